/*
 * Defines the document type strings used by the model and converts between them and
 * DocumentTypeEnum. For the five named types the two methods undo each other, and both fall back
 * to the unknown type for anything else.
 */
namespace TreehouseModel
{
    public static class DocumentTypes
    {
        public const string Part = "part";
        public const string Assembly = "assembly";
        public const string Drawing = "drawing";
        public const string Attachment = "attachment";
        public const string WeldmentCutList = "weldmentcutlist";
        public const string Unknown = "unknown";

        /// <summary>
        /// Matches exactly and case-sensitively, so "Part" and null both give
        /// DocumentTypeEnum.Unknown.
        /// </summary>
        public static DocumentTypeEnum GetEnumForType(string type)
        {
            switch (type)
            {
                case Attachment:
                    return DocumentTypeEnum.Attachment;
                case Assembly:
                    return DocumentTypeEnum.Assembly;
                case Drawing:
                    return DocumentTypeEnum.Drawing;
                case Part:
                    return DocumentTypeEnum.Part;
                case WeldmentCutList:
                    return DocumentTypeEnum.WeldmentCutList;
                default:
                    return DocumentTypeEnum.Unknown;
            }
        }

        /// <summary>
        /// Any enum value without a case, including Unknown itself, returns the string "unknown".
        /// </summary>
        public static string GetTypeForEnum(DocumentTypeEnum e)
        {
            switch (e)
            {
                case DocumentTypeEnum.Assembly:
                    return Assembly;
                case DocumentTypeEnum.Attachment:
                    return Attachment;
                case DocumentTypeEnum.Drawing:
                    return Drawing;
                case DocumentTypeEnum.Part:
                    return Part;
                case DocumentTypeEnum.WeldmentCutList:
                    return WeldmentCutList;
                default:
                    return Unknown;
            }
        }
    }
}
