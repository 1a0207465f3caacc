/*
 * Checks an Epdm configuration section against the dorvodor configuration section and returns a
 * flat list of errors. Each Epdm file or folder is matched to a dorvodor block by ModelId, then
 * its NameRule, FolderPath and field mappings are checked against that block's allowed and target
 * contexts. Field values hold {context.field:arg} blocks that are parsed with a regex, and field
 * names take the form field or field:arg. A separate pass, FindCyclicReferences, reports ids that
 * a block both maps in (ToSwPdm) and maps out (FromSwPdm), and GetFieldErrorsInfo formats
 * FieldError lists as text grouped by file and folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SW.Common.Configs;
using SW.Common.Configs.Elements;
using SW.Common.Configs.Sections;

namespace SW.Common.Helpers.Validate
{
    public static class ValidateHelper
    {
        #region Messages      

        /// <summary>
        /// Splits a field name or value argument from its field, as in Title:2.
        /// </summary>
        private static readonly char FIELD_DELIMITER = ':';
        /// <summary>
        /// Splits a context from a field inside a value block, as in Doc.Title; a valid block has
        /// exactly one.
        /// </summary>
        private static readonly char CONTEXT_DELIMITER= '.';
        /// <summary>
        /// Group 2 is the text inside braces up to the first colon, and group 3 is the optional
        /// colon plus the rest. For example, {Doc.Title:2} gives "Doc.Title" and ":2", and
        /// {Doc.Title} gives "Doc.Title" and "".
        /// </summary>
        private static readonly string VALUE_REGEX = @"(\{([^\:\{\}]*)(\:?[^\{\}]*)\})";
        
        /// <summary>
        /// Message templates below are filled through FormatWith; {0} and {1} take model ids,
        /// context names or field names.
        /// </summary>
        private static readonly string MESSAGE_FILE_NOT_FOUND = @"File with ModelId = {0} can not be found into dorvodor.config.";
        private static readonly string MESSAGE_FILE_SAME_NAMERULE = @"File with NameRule = {0} already exists. Possible error.";
        private static readonly string MESSAGE_EMPTY_NAMERULE = @"NameRule can not be empty";
        private static readonly string MESSAGE_FOLDER_NOT_FOUND = @"Folder with ModelId = {0} can not be found into dorvodor.config.";
        private static readonly string MESSAGE_FOLDER_SAME_NAMERULE = @"Folder with NameRule = {0} already exists. Possible error.";

        private static readonly string MESSAGE_TARGET_CONTEXT_NOT_FOUND = @"There is no context with ModelId = {0} (Marked as TargetContext).";
        private static readonly string MESSAGE_TARGET_CONTEXT_EMPTY = @"Context with ModelId = {0} marked as target. It can not be empty.";
        private static readonly string MESSAGE_TARGET_EMPTY = @"TargetContext with ModelId = {0} is empty.";
        private static readonly string MESSAGE_ALL_FIELDS_READONLY = @"All fields for context with ModelId = {0} are readonly. It can not be used as target (Marked as TargetContext).";

        private static readonly string MESSAGE_ALLOWED_CONTEXT_NOT_FOUND = @"There is no context with ModelId = {0} (Marked as AllowedContext).";
        private static readonly string MESSAGE_ALLOWED_CONTEXT_EMPTY = @"Context with ModelId = {0} marked as allowed. It can not be empty.";

        private static readonly string MESSAGE_FOLDER_FIELDS_EMPTY = @"Folder with ModelId = {0} is invalid. All fields are empty.";
        private static readonly string MESSAGE_FILE_FIELDS_EMPTY = @"File with ModelId = {0} is invalid. All fields are empty.";

        /// <summary>
        /// Holds a field-name placeholder; the check that uses it is the empty NameRule message in
        /// ValidateMandatoryFieldsInFileStructure.
        /// </summary>
        private static readonly string MESSAGE_MANDATORY_FIELD_EMPTY = @"Value for {0} can not be empty.";

        private static readonly string MESSAGE_FIELD_EMPTY = @"{0} can not be empty.";
        private static readonly string MESSAGE_FIELD_NOT_EMPTY = @"{0} should be empty.";

        private static readonly string MESSAGE_FIELD_NAME_READONLY = @"Field name error. Dorvodor field is read only. It can't be used as name: {0}.{1}";
        private static readonly string MESSAGE_FIELD_NAME_FORMAT = @"Field name error. You should fill name as follows: {0}:<value>";
        private static readonly string MESSAGE_FIELD_NAME_VALUE = @"Field name error. You can't use value for field, use as follows: {0}";
        private static readonly string MESSAGE_FIELD_NAME_TARGET_FIELD = @"Field name error. There is no <target context>.<field>: {0}.{1}";
        private static readonly string MESSAGE_FIELD_NAME_TARGET = @"Field name error. There is no target context: {0}";
        private static readonly string MESSAGE_FIELD_NAME_EMPTY = @"Field name can not be empty.";

        private static readonly string MESSAGE_FIELD_VALUE_FORMAT = @"Field value invalid format, please set as follows: <allowed context>.<field name>";
        private static readonly string MESSAGE_FIELD_VALUE_EMPTY = @"You should set value for: {0}.{1}";
        private static readonly string MESSAGE_FIELD_VALUE_NOT_EMPTY = @"You can't set value for: {0}.{1}";
        private static readonly string MESSAGE_FIELD_VALUE_CONTEXT_FIELD = @"There is no dorvodor <allowed context>.<field name>: {0}.{1}";
        private static readonly string MESSAGE_FIELD_VALUE_CONTEXT = @"There is no dorvodor context: {0}";
        private static readonly string MESSAGE_FIELD_VALUE_ALLOWED_CONTEXT = @"There is no allowed context: {0} for target object.";
        private static readonly string MESSAGE_FIELD_VALUE_EMPTY_COMMON = @"Value can not be empty.";
        private static readonly string MESSAGE_FIELD_VALUE_PARSE = @"Value parse error. Check value format.";

        #endregion

        /// <summary>
        /// main methos - calls other validation methods
        /// </summary>
        public static IList<ValidateResult> Validate(EpdmConfigurationSection epdm, DorvodorConfigurationSection dorvodor)
        {
            // Only the Epdm checks run here; FindCyclicReferences is not part of this pass and
            // must be called on its own.
            var result = new List<ValidateResult>();

            result.AddRange(ValidateEpdm(epdm, dorvodor));

            return result;
        }

        /// <summary>
        /// validate Epdm configs settings
        /// </summary>
        public static IList<ValidateResult> ValidateEpdm(EpdmConfigurationSection epdm, DorvodorConfigurationSection dorvodor)
        {
            var result = new List<ValidateResult>();

            // Runs in this order: mandatory NameRule checks, then folders, then files, so the
            // returned list is ordered the same way.
            result.AddRange(ValidateMandatoryFields(epdm, dorvodor));

            result.AddRange(ValidateFolders(epdm, dorvodor));

            result.AddRange(ValidateFiles(epdm, dorvodor));

            return result;
        }

        /// <summary>
        /// Reports blocks whose NameRule is null or empty while the matching dorvodor block
        /// requires one. Files are checked only when DoExport is set, while folders are checked
        /// regardless. An Epdm block with no dorvodor match is skipped here, because ValidateFiles
        /// and ValidateFolders report it.
        /// </summary>
        public static IList<ValidateResult> ValidateMandatoryFieldsInFileStructure(EpdmConfigurationSection epdm, DorvodorConfigurationSection dorvodor)
        {
            var result = new List<ValidateResult>();

            // Blank NameRules are picked with IsNullOrEmpty, so a NameRule that is only whitespace
            // is not caught here; ValidateCommonFields uses IsNullOrWhiteSpace and does catch it.
            foreach (var epdmFile in epdm.Files.Cast<EpdmFileConfiguration>().Where(a => string.IsNullOrEmpty(a.NameRule) && a.DoExport))
            {
                // Takes the first dorvodor file with the same ModelId; later duplicates in
                // dorvodor are ignored.
                var dorvodorFile = dorvodor.Files.Cast<DorvodorFileConfiguration>().FirstOrDefault(a => epdmFile.ModelId.EqualsWith(a.ModelId));

                // An empty NameRule is an error only when the matching dorvodor file or folder declares
                // NameRule as required.
                if (dorvodorFile != null && dorvodorFile.NameRule)
                {
                    result.Add(new FileError { Info = MESSAGE_EMPTY_NAMERULE, Target = epdmFile });
                }
            }

            // Unlike the file loop, this has no DoExport filter.
            foreach (var epdmFolder in epdm.Folders.Cast<EpdmFolderConfiguration>().Where(a => string.IsNullOrEmpty(a.NameRule)))
            {
                var dorvodorFolder = dorvodor.Folders.Cast<DorvodorFolderConfiguration>().FirstOrDefault(a => epdmFolder.ModelId.EqualsWith(a.ModelId));

                if (dorvodorFolder != null && dorvodorFolder.NameRule)
                {
                    result.Add(new FolderError {Info = MESSAGE_EMPTY_NAMERULE, Target = epdmFolder});
                }
            }

            return result;
        }
        /// <summary>
        /// validate settings in dorvodor.config field definitions
        /// </summary>
        public static IList<ValidateResult> ValidateMandatoryFields(EpdmConfigurationSection epdm, DorvodorConfigurationSection dorvodor)
        {
            var result = new List<ValidateResult>();

            result.AddRange(ValidateMandatoryFieldsInFileStructure(epdm, dorvodor));

            return result;
        }

        /// <summary>
        /// First reports NameRules shared by more than one file, then validates each file against
        /// its dorvodor counterpart. A missing counterpart gives a single FileError and skips all
        /// field checks for that file.
        /// </summary>
        public static IList<ValidateResult> ValidateFiles(EpdmConfigurationSection epdm, DorvodorConfigurationSection dorvodor)
        {
            var result = new List<ValidateResult>();

            var epdmFiles = epdm.Files.Cast<EpdmFileConfiguration>();

            // Groups non-empty NameRules exactly. Three files sharing "X" give one error whose
            // Target is the third file; the first two are not reported.
            result.AddRange(epdmFiles.Where(a => !string.IsNullOrEmpty(a.NameRule))
                    .GroupBy(a => a.NameRule)
                    .Where(a => a.Count() > 1)
                    .Select(a => new FileError { Info = MESSAGE_FILE_SAME_NAMERULE.FormatWith(a.Key), Target = a.Last() }));

            var dorvodorFiles = dorvodor.Files.Cast<DorvodorFileConfiguration>();

            foreach (EpdmFileConfiguration epdmFile in epdmFiles)
            {
                var dorvodorFile = dorvodorFiles.FirstOrDefault(a => epdmFile.ModelId.EqualsWith(a.ModelId));

                if (dorvodorFile == null)
                {
                    result.Add(new FileError { Target = epdmFile, Info = MESSAGE_FILE_NOT_FOUND.FormatWith(epdmFile.ModelId) });
                }
                else
                {
                    // Resolves the ValidateCommonFields overload for files at run time, because
                    // ValidateEpdmBlock takes dynamic arguments.
                    var fieldErrors = ValidateEpdmBlock(epdmFile, dorvodorFile, dorvodor.Contexts);

                    // Errors built by the checks below carry no file, so the Epdm file is attached
                    // here before they join the result.
                    FieldError.SetFile(fieldErrors, epdmFile);

                    result.AddRange(fieldErrors);
                }
            }

            return result;
        }

        
        /// <summary>
        /// Mirrors ValidateFiles for folders: first duplicate NameRules, then a per-folder lookup
        /// by ModelId followed by a block validation.
        /// </summary>
        public static IList<ValidateResult> ValidateFolders(EpdmConfigurationSection epdm, DorvodorConfigurationSection dorvodor)
        {
            var result = new List<ValidateResult>();

            var epdmFolders = epdm.Folders.Cast<EpdmFolderConfiguration>();

            result.AddRange(epdmFolders.Where(a => !string.IsNullOrEmpty(a.NameRule))
                    .GroupBy(a => a.NameRule)
                    .Where(a => a.Count() > 1)
                    .Select(a => new FolderError { Info = MESSAGE_FOLDER_SAME_NAMERULE.FormatWith(a.Key), Target = a.Last() }));

            var dorvodorFolders = dorvodor.Folders.Cast<DorvodorFolderConfiguration>();

            foreach (EpdmFolderConfiguration epdmFolder in epdmFolders)
            {
                // Compares in the other direction from ValidateFiles (dorvodor id first). This
                // matters only if EqualsWith is not symmetric.
                var dorvodorFolder = dorvodorFolders.FirstOrDefault(a => a.ModelId.EqualsWith(epdmFolder.ModelId));

                if (dorvodorFolder == null)
                {
                    result.Add(new FolderError { Target = epdmFolder, Info = MESSAGE_FOLDER_NOT_FOUND.FormatWith(epdmFolder.ModelId) });
                }
                else
                {
                    var fieldErrors = ValidateEpdmBlock(epdmFolder, dorvodorFolder, dorvodor.Contexts);

                    FieldError.SetFolder(fieldErrors, epdmFolder);

                    result.AddRange(fieldErrors);
                }
            }

            return result;
        }

        /// <summary>
        /// Checks a file's NameRule against its dorvodor file: it is required when the dorvodor
        /// flag is set and forbidden otherwise. A required NameRule is parsed as a value with the
        /// ToSwPdm direction, so its {context.field} blocks must name contexts allowed for ToSwPdm.
        /// </summary>
        public static IList<FieldError> ValidateCommonFields(EpdmFileConfiguration epdmFile, DorvodorFileConfiguration dorvodorFile, DorvodorContextsConfiguration dorvodorContexts)
        {
            IList<FieldError> fieldErrors = new List<FieldError>();

            var dorvodorContextsEnumerable = dorvodorContexts.Cast<DorvodorContextConfiguration>();

            if (dorvodorFile.NameRule)
            {
                if (!string.IsNullOrWhiteSpace(epdmFile.NameRule))
                {
                    // Replaces the empty list with the value errors rather than appending to it;
                    // nothing was collected before, so no errors are lost.
                    fieldErrors = ValidateFieldValue(epdmFile.NameRule, true, dorvodorFile, dorvodorContextsEnumerable);
                }
                else
                {
                    // The null target is filled in later by the caller through SetFile and
                    // SetTarget.
                    fieldErrors = new List<FieldError>
                    {
                        FieldError.InvalidFieldValue(null, MESSAGE_FIELD_EMPTY.FormatWith("NameRule"))
                    };
                }
            }
            else if (!string.IsNullOrWhiteSpace(epdmFile.NameRule))
            {
                fieldErrors = new List<FieldError>
                {
                    FieldError.InvalidFieldValue(null, MESSAGE_FIELD_NOT_EMPTY.FormatWith("NameRule"))
                };
            }
           
            // The list goes to SetKind with FileField, so GetFieldErrorsInfo can group these
            // errors under their file.
            FieldError.SetKind(fieldErrors, FieldErrorKind.FileField);
            return fieldErrors;
        }

        /// <summary>
        /// Same NameRule rule as the file overload, plus a FolderPath check. FolderPath must be
        /// non-blank when the dorvodor folder flag is set and blank when it is not. At most one
        /// FolderPath error is added.
        /// </summary>
        public static IList<FieldError> ValidateCommonFields(EpdmFolderConfiguration epdmFolder, DorvodorFolderConfiguration dorvodorFolder, DorvodorContextsConfiguration dorvodorContexts)
        {
            IList<FieldError> fieldErrors = new List<FieldError>();

            var dorvodorContextsEnumerable = dorvodorContexts.Cast<DorvodorContextConfiguration>();

            if (dorvodorFolder.NameRule)
            {
                if (!string.IsNullOrWhiteSpace(epdmFolder.NameRule))
                {
                    // The direction is fixed to ToSwPdm here, as in the file overload.
                    fieldErrors = ValidateFieldValue(epdmFolder.NameRule, true, dorvodorFolder, dorvodorContextsEnumerable);
                }
                else
                {
                    fieldErrors = new List<FieldError>
                    {
                        FieldError.InvalidFieldValue(null, MESSAGE_FIELD_EMPTY.FormatWith("NameRule"))
                    };
                }
            }
            else if (!string.IsNullOrWhiteSpace(epdmFolder.NameRule))
            {
                fieldErrors = new List<FieldError>
                {
                    FieldError.InvalidFieldValue(null, MESSAGE_FIELD_NOT_EMPTY.FormatWith("NameRule"))
                };
            }

            // Stays null when FolderPath matches its flag, so nothing is appended in that case.
            FieldError fieldError = null;
            if (dorvodorFolder.FolderPath && string.IsNullOrWhiteSpace(epdmFolder.FolderPath))
            {
                fieldError = new FieldError
                {
                    Info = MESSAGE_FIELD_EMPTY.FormatWith("FolderPath"),
                    Kind = FieldErrorKind.FolderField
                };
            }
            else if (!dorvodorFolder.FolderPath && !string.IsNullOrWhiteSpace(epdmFolder.FolderPath))
            {
                fieldError = new FieldError
                {
                    Info = MESSAGE_FIELD_NOT_EMPTY.FormatWith("FolderPath"),
                    Kind = FieldErrorKind.FolderField
                };
            }

            if (fieldError != null)
            {
                // Appends to whichever list the NameRule branch left; that may be the list
                // returned by ValidateFieldValue.
                fieldErrors.Add(fieldError);
            }

            FieldError.SetKind(fieldErrors, FieldErrorKind.FolderField);
            return fieldErrors;
        }

        /// <summary>
        /// Shared by files and folders: dynamic dispatch picks the matching ValidateCommonFields
        /// overload from the runtime types. After that, every ToSwPdm mapping is checked with
        /// isToSwPdm true and every FromSwPdm mapping with false. The Epdm block must expose
        /// ToSwPdm and FromSwPdm collections, and the dorvodor block must expose ToSwPdm and
        /// FromSwPdm allowed-context settings.
        /// </summary>
        public static IList<FieldError> ValidateEpdmBlock(dynamic epdmBlock, dynamic dorvodorBlock, DorvodorContextsConfiguration dorvodorContexts)
        {
            var fieldErrors = new List<FieldError>();

            fieldErrors.AddRange(ValidateCommonFields(epdmBlock, dorvodorBlock, dorvodorContexts));

            // Reuses the one dynamic variable for both directions; it is reassigned to FromSwPdm
            // below.
            dynamic epdmFields = epdmBlock.ToSwPdm;

            foreach(var epdmField in epdmFields)
            {
                fieldErrors.AddRange(ValidateField(epdmField as FieldConfiguration, true, dorvodorBlock, dorvodorContexts));
            }

            epdmFields = epdmBlock.FromSwPdm;

            foreach (var epdmField in epdmFields)
            {
                fieldErrors.AddRange(ValidateField(epdmField as FieldConfiguration, false, dorvodorBlock, dorvodorContexts));
            }

            return fieldErrors;
        }

        /// <summary>
        /// Validates a single folder: it repeats the per-folder step of ValidateFolders but skips
        /// the duplicate NameRule check, which needs the whole collection.
        /// </summary>
        public static IList<ValidateResult> ValidateFolder(EpdmFolderConfiguration epdmFolder, DorvodorConfigurationSection dorvodor)
        {
            var result = new List<ValidateResult>();
        
            var dorvodorFolder = dorvodor.Folders.Cast<DorvodorFolderConfiguration>().FirstOrDefault(a => a.ModelId.EqualsWith(epdmFolder.ModelId));

            if (dorvodorFolder == null)
            {
                result.Add(new FolderError { Target = epdmFolder, Info = MESSAGE_FOLDER_NOT_FOUND.FormatWith(epdmFolder.ModelId) });
            }
            else
            {
                var fieldErrors = ValidateEpdmBlock(epdmFolder, dorvodorFolder, dorvodor.Contexts);

                FieldError.SetFolder(fieldErrors, epdmFolder);

                result.AddRange(fieldErrors);
            }

            return result;
        }

        /// <summary>
        /// Validates a single file: it repeats the per-file step of ValidateFiles without the
        /// duplicate NameRule check.
        /// </summary>
        public static IList<ValidateResult> ValidateFile(EpdmFileConfiguration epdmFile, DorvodorConfigurationSection dorvodor)
        {
            var result = new List<ValidateResult>();

            var dorvodorFile = dorvodor.Files.Cast<DorvodorFileConfiguration>().FirstOrDefault(a => a.ModelId.EqualsWith(epdmFile.ModelId));

            if (dorvodorFile == null)
            {
                result.Add(new FileError { Target = epdmFile, Info = MESSAGE_FILE_NOT_FOUND.FormatWith(epdmFile.ModelId) });
            }
            else
            {
                var fieldErrors = ValidateEpdmBlock(epdmFile, dorvodorFile, dorvodor.Contexts);

                FieldError.SetFile(fieldErrors, epdmFile);

                result.AddRange(fieldErrors);
            }

            return result;
        }

        /// <summary>
        /// Validate one field; isFile - we are searching dorvodor file/folder
        /// </summary>
        public static IList<ValidateResult> ValidateField(FieldConfiguration epdmField, string blockModelId, bool isToSwPdm, bool isFile, DorvodorConfigurationSection dorvodor)
        {
            // Lets a caller validate one mapping knowing only the block's ModelId. It looks the
            // block up among files or folders, then delegates to the overload that takes a block.
            var result = new List<ValidateResult>();

            BasicConfigElement dorvodorBlock = null;
            if (isFile)
            {
                dorvodorBlock = dorvodor.Files.Cast<DorvodorFileConfiguration>().FirstOrDefault(a => a.ModelId.EqualsWith(blockModelId));
            }
            else
            {
                dorvodorBlock = dorvodor.Folders.Cast<DorvodorFolderConfiguration>().FirstOrDefault(a => a.ModelId.EqualsWith(blockModelId));
            }

            if (dorvodorBlock != null)
            {
                result.AddRange(ValidateField(epdmField, isToSwPdm, dorvodorBlock, dorvodor.Contexts));
            }
            else
            {
                // With no matching block, the field itself becomes the error target and the
                // message names the missing file or folder id.
                result.Add(FieldError.InvalidFieldValue(epdmField, isFile ? MESSAGE_FILE_NOT_FOUND.FormatWith(blockModelId) 
                                                                          : MESSAGE_FOLDER_NOT_FOUND.FormatWith(blockModelId)));
            }

            return result;
        }

        /// <summary>
        /// Validate one field with dorvodorFile or dorvodorFolder block
        /// </summary>          
        public static IList<FieldError> ValidateField(FieldConfiguration epdmField, bool isToSwPdm, dynamic dorvodorBlock, DorvodorContextsConfiguration dorvodorContexts)
        {
            // Value errors come first and name errors second in the returned list. SetTarget then
            // passes the mapping to every error, because the helpers below create them with a null
            // target.
            var fieldErrors = new List<FieldError>();

            // Cast once here so both helpers can enumerate contexts as
            // DorvodorContextConfiguration.
            var dorvodorContextsEnumerable = dorvodorContexts.Cast<DorvodorContextConfiguration>();

            var value = ValidateFieldValue(epdmField.Value, isToSwPdm, dorvodorBlock, dorvodorContextsEnumerable);

            fieldErrors.AddRange(value);

            var name = ValidateFieldName(epdmField.Name, isToSwPdm, dorvodorBlock, dorvodorContextsEnumerable);

            fieldErrors.AddRange(name);
         
            FieldError.SetTarget(fieldErrors, epdmField);

            return fieldErrors;
        }

        /// <summary>
        /// Checks the name side of a mapping against the block's target context for the given
        /// direction. The name must be a field of that context that is not ReadOnly. A trailing
        /// argument is required when the field's Value flag is set and forbidden otherwise. A blank
        /// name gives a single error.
        /// </summary>
        private static IList<FieldError> ValidateFieldName(string value, bool isToSwPdm, dynamic dorvodorBlock, IEnumerable<DorvodorContextConfiguration> dorvodorContextsEnumerable)
        {
            var fieldErrors = new List<FieldError>();

            if (!string.IsNullOrWhiteSpace(value))
            {
                // The target context id comes from ToSwPdm or FromSwPdm on the dorvodor block. A
                // null id simply finds no context below.
                string targetBlockContextModelId = (isToSwPdm ? dorvodorBlock.ToSwPdm : dorvodorBlock.FromSwPdm).TargetContext as string;

                var dorvodorContext = dorvodorContextsEnumerable.FirstOrDefault(a => a.ModelId.EqualsWith(targetBlockContextModelId));

                if (dorvodorContext != null)
                {
                    // A colon at index 0 is not treated as a delimiter. For example, ":x" stays
                    // whole as the field name and then fails the field lookup.
                    var colonIndex = value.IndexOf(FIELD_DELIMITER);
                    var fieldName = value;
                    var fieldNameValue = string.Empty;
                    if (colonIndex > 0)
                    {
                        fieldName = value.Substring(0, colonIndex);
                        // The argument keeps its leading colon: "Rev:2" gives field "Rev" and
                        // argument ":2", and "Rev:" gives ":", which the check below treats as
                        // empty.
                        fieldNameValue = value.Substring(colonIndex);
                    }

                    var targetBlockFieldContext = dorvodorContext.Fields.Cast<DorvodorFieldContextConfiguration>().FirstOrDefault(a => a.Name.EqualsWith(fieldName));

                    if (targetBlockFieldContext != null)
                    {
                        // A ReadOnly field is reported but still goes through the argument checks,
                        // so one name can give two errors.
                        if (targetBlockFieldContext.ReadOnly)
                        {
                            fieldErrors.Add(FieldError.InvalidFieldValue(null, MESSAGE_FIELD_NAME_READONLY.FormatWith(targetBlockContextModelId, fieldName)));
                        }
                        if (targetBlockFieldContext.Value)
                        {
                            //if there is no colon, or value parameter is empty - error
                            if (string.IsNullOrEmpty(fieldNameValue) || fieldNameValue.EqualsWith(":"))
                            {
                                fieldErrors.Add(FieldError.InvalidFieldValue(null, MESSAGE_FIELD_NAME_FORMAT.FormatWith(fieldName)));
                            }
                        }
                        else
                        {
                            // The repeated !Value test is always true inside this else branch. For
                            // example, "Title:x" on a field without Value is rejected.
                            if (!targetBlockFieldContext.Value && !string.IsNullOrEmpty(fieldNameValue))
                            {
                                fieldErrors.Add(FieldError.InvalidFieldValue(null, MESSAGE_FIELD_NAME_VALUE.FormatWith(fieldName)));
                            }
                        }
                    }
                    else
                    {
                        // The field name is missing from the target context's field list.
                        fieldErrors.Add(FieldError.InvalidFieldValue(null, MESSAGE_FIELD_NAME_TARGET_FIELD.FormatWith(targetBlockContextModelId, fieldName)));
                    }
                }
                else
                {
                    // The target context id set on the dorvodor block matches no declared context.
                    fieldErrors.Add(FieldError.InvalidFieldValue(null, MESSAGE_FIELD_NAME_TARGET.FormatWith(targetBlockContextModelId)));
                }
            }
            else
            {
                fieldErrors.Add(FieldError.InvalidFieldValue(null, MESSAGE_FIELD_NAME_EMPTY));
            }

            return fieldErrors;
        }

        /// <summary>
        /// Checks every {context.field:arg} block in a mapping value. Each block must name exactly
        /// one context and field, the context must be allowed for the direction and declared, and
        /// the field must exist in it. An argument is required or forbidden by the field's Value
        /// flag. A value with no braced block gives a single parse error.
        /// </summary>
        private static IList<FieldError> ValidateFieldValue(string value, bool isToSwPdm, dynamic dorvodorBlock, IEnumerable<DorvodorContextConfiguration> dorvodorContextsEnumerable)
        {
            var fieldErrors = new List<FieldError>();

            var parsedValue = ParseValue(value);

            if (parsedValue.Count > 0)
            {
                foreach (var item in parsedValue)
                {
                    // A block such as {:x} or {} has an empty name part and is reported as an
                    // empty value.
                    if (!string.IsNullOrWhiteSpace(item.Item1))
                    {
                        var dotIndex = item.Item1.IndexOf(CONTEXT_DELIMITER);
                        // Needs exactly one dot: "Doc.Title" passes, while "Title" (no dot) and
                        // "a.b.c" (first and last dot differ) fail.
                        if (dotIndex == -1 || dotIndex != item.Item1.LastIndexOf(CONTEXT_DELIMITER))
                        {
                            fieldErrors.Add(FieldError.InvalidFieldValue(null, MESSAGE_FIELD_VALUE_FORMAT));
                        }
                        else
                        {
                            var epdmContext = item.Item1.Substring(0, dotIndex);
                            var epdmFieldName = item.Item1.Substring(dotIndex + 1);
                            // The direction flag picks which allowed-context list applies; the
                            // same flag selects ToSwPdm or FromSwPdm on the dorvodor block in
                            // ValidateFieldName.
                            DorvodorAllowedContextsConfiguration allowedContexts = isToSwPdm ? dorvodorBlock.ToSwPdm : dorvodorBlock.FromSwPdm;

                            //check for context name
                            if (allowedContexts.ConfigElements.ContainsKey(epdmContext))
                            {
                                var dorvodorContext = dorvodorContextsEnumerable.FirstOrDefault(a => a.ModelId.EqualsWith(epdmContext));

                                if (dorvodorContext != null)
                                {
                                    var dorvodorField = dorvodorContext.Fields.Cast<DorvodorFieldContextConfiguration>().FirstOrDefault(a => a.Name.EqualsWith(epdmFieldName));

                                    if (dorvodorField != null)
                                    {
                                        if (dorvodorField.Value)
                                        {
                                            // When the dorvodor field expects an argument, both a
                                            // missing argument and a bare colon count as empty.
                                            if (string.IsNullOrWhiteSpace(item.Item2) || item.Item2.EqualsWith(":"))
                                            {
                                                fieldErrors.Add(FieldError.InvalidFieldValue(null, MESSAGE_FIELD_VALUE_EMPTY.FormatWith(epdmContext, epdmFieldName)));
                                            }
                                        }
                                        else
                                        {
                                            // A bare ":" is non-blank, so {Doc.Title:} is rejected
                                            // for a field without Value, while the Value branch
                                            // above accepts neither ":" nor blank.
                                            if (!string.IsNullOrWhiteSpace(item.Item2))
                                            {
                                                fieldErrors.Add(FieldError.InvalidFieldValue(null, MESSAGE_FIELD_VALUE_NOT_EMPTY.FormatWith(epdmContext, epdmFieldName)));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        fieldErrors.Add(FieldError.InvalidFieldValue(null, MESSAGE_FIELD_VALUE_CONTEXT_FIELD.FormatWith(epdmContext, epdmFieldName)));
                                    }
                                }
                                else
                                {
                                    fieldErrors.Add(FieldError.InvalidFieldValue(null, MESSAGE_FIELD_VALUE_CONTEXT.FormatWith(epdmContext)));
                                }
                            }
                            else
                            {
                                fieldErrors.Add(FieldError.InvalidFieldValue(null, MESSAGE_FIELD_VALUE_ALLOWED_CONTEXT.FormatWith(epdmContext)));
                            }
                        }
                    }
                    else
                    {
                        fieldErrors.Add(FieldError.InvalidFieldValue(null,  MESSAGE_FIELD_VALUE_EMPTY_COMMON));
                    }
                }
            }
            else
            {
                fieldErrors.Add(FieldError.InvalidFieldValue(null, MESSAGE_FIELD_VALUE_PARSE));
            }

            return fieldErrors;
        }

        /// <summary>
        /// Splits at the first colon and drops it: "Rev:2" gives ("Rev", "2"), "Rev:" gives ("Rev",
        /// ""), and "Rev" gives ("Rev", ""). A leading colon does split here, unlike in
        /// ValidateFieldName.
        /// </summary>
        public static Tuple<string, string> ParseFieldName(string name)
        {
            var colonIndex = name.IndexOf(FIELD_DELIMITER);

            if (colonIndex >= 0)
            {
                return new Tuple<string, string>(name.Substring(0, colonIndex), name.Substring(colonIndex + 1, name.Length - colonIndex - 1));
            }

            return new Tuple<string, string>(name, string.Empty);
        }

        /// <summary>
        /// Rebuilds a name from the output of ParseFieldName: ("Rev", "2") gives "Rev:2", and an
        /// empty or null argument gives only the field name.
        /// </summary>
        public static string GetFieldName(string fieldName, string fieldNameValue)
        {
            if (!string.IsNullOrEmpty(fieldNameValue))
            {
                return $"{fieldName}{FIELD_DELIMITER}{fieldNameValue}";    
            }
            else
            {
                return fieldName;
            }
        }

        /// <summary>
        /// returns a (name, :value) pair for every {name:value} block found in value
        /// </summary>
        public static IList<Tuple<string, string>> ParseValue(string value)
        {
            var result = new List<Tuple<string, string>>();
            // Builds a new Regex on each call from VALUE_REGEX.
            var regex = new Regex(VALUE_REGEX);

            if (regex.IsMatch(value))
            {
                // Walks the matches left to right, so "{A.x}{B.y:1}" gives ("A.x", "") then
                // ("B.y", ":1"). Group 3 keeps its colon, which is why the callers compare against
                // ":".
                var match = regex.Match(value); 
                while (match.Groups.Count == 4)
                {
                    result.Add(new Tuple<string, string>(match.Groups[2].Captures[0]?.Value, match.Groups[3].Captures[0]?.Value));
                    match = match.NextMatch();
                }
            }

            return result;
        }

        #region dfs clear
        /// <summary>
        /// Looks for ids that a block both maps in and maps out, folders first and then files, all
        /// into one list. The dynamic collections are cast to their concrete types to get a plain
        /// enumerator.
        /// </summary>
        public static List<FieldError> FindCyclicReferences(dynamic epdmConfig, dynamic dorvodorConfig)
        {
            var result = new List<FieldError>();

            dynamic epdmFolders = epdmConfig.Folders;

            dynamic epdmFiles = epdmConfig.Files;

            GetDuplicatedMappings(dorvodorConfig, ((EpdmFoldersConfiguration)epdmFolders).GetEnumerator(), result, false);

            GetDuplicatedMappings(dorvodorConfig, ((EpdmFilesConfiguration)epdmFiles).GetEnumerator(), result, true);

            return result;
        }

        /// <summary>
        /// Formats errors as text: all FileField errors grouped by file ModelId, then all
        /// FolderField errors grouped by folder ModelId, each shown as a header line followed by
        /// tab-indented messages. Errors of any other kind are left out. Each FileField error must
        /// have File set, and each FolderField error must have Folder set.
        /// </summary>
        public static string GetFieldErrorsInfo(List<FieldError> fieldErrors)
        {
            var result = new StringBuilder();

            var fileErrors = fieldErrors
                .Where(fe => fe.Kind == FieldErrorKind.FileField)
                .GroupBy(feg => feg.File.ModelId);

            var folderErrors = fieldErrors
                .Where(fe => fe.Kind == FieldErrorKind.FolderField)
                .GroupBy(feg => feg.Folder.ModelId);

            foreach (var fileError in fileErrors)
            {
                // The header label comes from the resource string keyed "File", followed by ": "
                // and the model id, for example "File: Drawing".
                result.Append(ResourceHelper.GetResourceString("File")).Append(": ");
                result.AppendLine(fileError.Key);

                foreach (var fe in fileError)
                {
                    result.Append("\t").AppendLine(fe.Info);
                }
            }

            foreach (var folderError in folderErrors)
            {
                result.Append(ResourceHelper.GetResourceString("Folder")).Append(": ");
                result.AppendLine(folderError.Key);

                foreach (var fe in folderError)
                {
                    result.Append("\t").AppendLine(fe.Info);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// For each block, collects the ToSwPdm values with outer braces removed, and the FromSwPdm
        /// names prefixed with the block's target context. Every id in both lists is reported as
        /// one error whose Info is that id. The variable epdmFolder also holds files when isFile is
        /// true.
        /// </summary>
        private static void GetDuplicatedMappings(dynamic dorvodorConfig, IEnumerator configEnum, List<FieldError> resultList, bool isFile)
        {
            while (configEnum.MoveNext())
            {
                var toSwPdmIds = new List<string>();
                var fromSwPdmIds = new List<string>();

                dynamic epdmFolder = configEnum.Current;

                var toSwPdmFields = (IEnumerator)epdmFolder.ToSwPdm.GetEnumerator();
                var fromSwPdmFields = (IEnumerator)epdmFolder.FromSwPdm.GetEnumerator();

                while (toSwPdmFields.MoveNext())
                {
                    FieldConfiguration fieldMapping = (FieldConfiguration)toSwPdmFields.Current;

                    // A ToSwPdm value "{Doc.Title}" becomes "Doc.Title". A value holding several
                    // blocks keeps its inner braces and will not match any id built below.
                    toSwPdmIds.Add(StripBraces(fieldMapping.Value));
                }

                // The target context is resolved once per block, from its ModelId and ObjectType,
                // for the FromPDM direction.
                string targetContext = ConfigurationHelper.GetTargetContext(epdmFolder.ModelId, epdmFolder.ObjectType, FieldMappingDirection.FromPDM, dorvodorConfig);

                while (fromSwPdmFields.MoveNext())
                {
                    var fieldMapping = (FieldConfiguration)fromSwPdmFields.Current;
                    // A name "Title" with target context "Doc" gives "Doc.Title", which matches
                    // the ToSwPdm id from "{Doc.Title}" above.
                    var fromSwPdm = targetContext + "." + fieldMapping.Name;
                    fromSwPdmIds.Add(fromSwPdm);
                }

                var duplicates = new List<string>();
                // Intersect removes repeats, so an id listed twice on either side still gives only
                // one error.
                duplicates.AddRange(toSwPdmIds.Intersect(fromSwPdmIds));

                foreach (var duplicate in duplicates)
                {
                    FieldError fe = new FieldError();
                    // Kind and the owning file or folder are set so that GetFieldErrorsInfo can
                    // group these errors.
                    fe.Kind = isFile ? FieldErrorKind.FileField : FieldErrorKind.FolderField;

                    if (isFile)
                        fe.File = (EpdmFileConfiguration)configEnum.Current;
                    else
                        fe.Folder = (EpdmFolderConfiguration)configEnum.Current;

                    fe.Info = duplicate;

                    resultList.Add(fe);
                }
            }
        }

        /// <summary>
        /// Removes at most one leading "{" and one trailing "}", each tested on the original
        /// string: "{a}" gives "a", "{a" gives "a", and "a" stays "a". Only one brace is removed
        /// from each end, so "{{a}}" gives "{a}".
        /// </summary>
        private static string StripBraces(string value)
        {
            var newValue = value;

            if (value.StartsWith("{"))
            {
                newValue = newValue.Remove(0, 1);
            }
            if (value.EndsWith("}"))
            {
                newValue = newValue.Remove(newValue.Length - 1, 1);
            }

            return newValue;
        }
        #endregion dfs clear
    }
}
