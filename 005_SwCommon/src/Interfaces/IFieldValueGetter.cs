namespace SW.Common.Interfaces
{
    /// <summary>
    /// Getter of builtin fields. For mapping and FBP
    /// </summary>
    public interface IFieldValueGetter
    {
        /// <summary>
        /// Returns the value of a built-in field by name, for mapping and FBP.
        /// </summary>
        object GetFieldValue(string field);
    }
}
