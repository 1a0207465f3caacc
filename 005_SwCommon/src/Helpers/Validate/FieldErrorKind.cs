/*
 * Distinguishes ordinary field errors from errors on folder fields and file fields.
 */
using System.Windows;
using System.Windows.Controls;

namespace SW.Common.Helpers.Validate
{
    public enum FieldErrorKind
    {
        Typical,
        FolderField,
        FileField
    }
}
