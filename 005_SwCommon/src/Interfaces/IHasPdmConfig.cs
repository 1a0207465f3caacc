using SW.Common.Interfaces;
using System.Collections.Generic;

namespace SW.Common.Interfaces
{
    /// <summary>
    /// Return a list of names 
    /// </summary>
    public interface IHasPdmConfig
    {
        /// <summary>
        /// Returns the names of the properties that relate to the PDM.
        /// </summary>
        List<string> GetPdmRelatedPropertiesList();
    }
}
