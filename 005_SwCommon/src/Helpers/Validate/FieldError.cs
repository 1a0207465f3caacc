/*
 * Validation result for a field configuration whose Message depends on Kind: a plain field error
 * names the field, while folder and file field errors give the ModelId of the Folder or File set
 * on them. InvalidFieldValue builds an error with only Target and Info, and the static Set helpers
 * write one value onto every error in a list. Source is always empty and LineNumber is always 0.
 */
using SW.Common.Configs.Sections;
using System.Collections.Generic;

namespace SW.Common.Helpers.Validate
{
    /// <summary>
    /// Object that store an error for FieldConfiguration Configuration Section
    /// </summary>
    public class FieldError : ValidateResultGeneric<FieldConfiguration>
    {
        public FieldErrorKind Kind { get; set; }
        public EpdmFolderConfiguration Folder { get; set; }
        public EpdmFileConfiguration File { get; set; }
        public override string Message
        {
            get
            {
                // Typical and any kind not listed give the same text. A null Target, Folder or
                // File leaves the name blank, as in "Invalid common field for folder with ModelId
                // = . " followed by Info.
                switch (Kind)
                {
                    case FieldErrorKind.Typical:
                        return $"FieldConfiguration with Name = {Target?.Name} contains error. {Info}";
                    case FieldErrorKind.FolderField:
                        return $"Invalid common field for folder with ModelId = {Folder?.ModelId}. {Info}";
                    case FieldErrorKind.FileField:
                        return $"Invalid common field for file with ModelId = {File?.ModelId}. {Info}";

                    default:
                        return $"FieldConfiguration with Name = {Target?.Name} contains error. {Info}";
                }
            }
        }

        public override int LineNumber
        {
            get
            {
                return default;
            }
        }

        public override string Source
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Kind keeps its default value, and Folder and File stay null until the Set helpers below
        /// assign them.
        /// </summary>
        public static FieldError InvalidFieldValue(FieldConfiguration target = null, string info = "")
        {
            return new FieldError
            {
                Target = target,
                Info = info
            };
        }

        /// <summary>
        /// An empty list is left unchanged, and a null list throws when enumerated.
        /// </summary>
        public static void SetTarget(IList<FieldError> results, FieldConfiguration target)
        {
            foreach (FieldError error in results)
            {
                error.Target = target;
            }
        }

        public static void SetKind(IList<FieldError> results, FieldErrorKind kind)
        {
            foreach (FieldError error in results)
            {
                error.Kind = kind;
            }
        }

        public static void SetFolder(IList<FieldError> results, EpdmFolderConfiguration folder)
        {
            foreach (FieldError error in results)
            {
                error.Folder = folder;
            }
        }

        public static void SetFile(IList<FieldError> results, EpdmFileConfiguration file)
        {
            foreach (FieldError error in results)
            {
                error.File = file;
            }
        }
    }
}
