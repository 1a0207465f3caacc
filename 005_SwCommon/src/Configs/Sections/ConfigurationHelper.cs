using SW.Common.Configs;
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;
using SW.Common.Configs.Providers;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SW.Common.Configs.Sections
{
    /// <summary>
    /// Helpers class used as mediator between all other settings, e.g. DORVODOR and EPDM.
    /// </summary>
    public class ConfigurationHelper
    {
        private List<string> pdmPropertiesList = new List<string>();

        /// <summary>
        /// The result is cached after the first call that finds properties, so later calls ignore
        /// their arguments. An empty result is recomputed on every call.
        /// </summary>
        public List<string> GetPdmRelatedPropertiesList(IEnumerable<FieldConfiguration> toSwPdm, IEnumerable<FieldConfiguration> fromSwPdm)
        {
            if (pdmPropertiesList.Count > 0)
            {
                return pdmPropertiesList;
            }
            var pdmProps = new HashSet<string>();
            foreach (var field in toSwPdm) // process fields to epdm
            {
                StringUtil.GetPropertyCodeAndVariable<SwPdmFileProperties>(field.Name, out string normalizedFieldName);
                pdmProps.Add(normalizedFieldName);
            }

            var regex = new Regex(RuleEvaluator.VARIABLE_PATTERN, RegexOptions.Compiled|RegexOptions.Singleline|RegexOptions.IgnorePatternWhitespace);
            foreach (var field in fromSwPdm) // process fields from epdm
            {
                var matches = regex.Matches(field.Value);
                foreach (Match match in matches)
                {
                    // Group 1 of the variable pattern holds the raw variable text; a name that
                    // does not resolve to a known property is kept as written.
                    var varName = StringUtil.GetVariableName(match.Groups[1].Value);
                    StringUtil.GetPropertyCodeAndVariable<SwPdmFileProperties>(varName, out string normalizedVarName);
                    if (normalizedVarName == null)
                    {
                        normalizedVarName = varName;
                    }
                    pdmProps.Add(normalizedVarName);
                }
            }
            pdmPropertiesList = pdmProps.ToList();
                
            return pdmPropertiesList;
        }

        /// <summary>
        /// Gets target context in DORVODOR to write properties to.        
        /// </summary>
        /// <param name="modelId">ID of the configuration</param>
        /// <param name="objectType">type of configuration(folder or file)</param>
        /// <param name="mappingDirection">direction of TO SW or FROM SW mapping</param>
        public static string GetTargetContext(string modelId, MappingObjectType objectType, FieldMappingDirection mappingDirection, DorvodorConfigurationSection dorvodorConfig = null)
        {
            // With no section passed, this falls back to the cached DORVODOR config, so Init must have
            // run.
            if (dorvodorConfig == null)
            {
                dorvodorConfig = SWPDMConfigManager.DorvodorConfig();
            }

            var folders = dorvodorConfig.Folders;
            var files = dorvodorConfig.Files;
            string targetContext = "";
            if (objectType == MappingObjectType.Folder)
            {
                var folderConfig = folders[modelId];
                if (folderConfig != null)
                {
                    targetContext = mappingDirection == FieldMappingDirection.FromPDM ?
                        folderConfig.FromSwPdm?.TargetContext :
                        folderConfig.ToSwPdm?.TargetContext;
                }
            } else
            {
                var fileConfig = files[modelId];
                if (fileConfig != null)
                {
                    targetContext = mappingDirection == FieldMappingDirection.FromPDM ?
                        fileConfig.FromSwPdm?.TargetContext :
                        fileConfig.ToSwPdm?.TargetContext;
                }
            }

            return targetContext;
        }

        /// <summary>
        /// From-PDM fields are added first, so a To-PDM field with the same name replaces them.
        /// </summary>
        public static FieldsConfiguration GetFileFolderEpdmFields(FieldsConfiguration toPdm, FieldsConfiguration fromPdm)
        {
            var epdmFields = new FieldsConfiguration();
            if (fromPdm != null)
            {
                foreach (FieldConfiguration fld in fromPdm)
                {
                    epdmFields.AddElement(fld.Name, fld);
                }
            }
            if (toPdm != null)
            {
                foreach (FieldConfiguration fld in toPdm) //we deliberately allow to override "FROM EPDM" fields with "TO EPDM" fields if they're from the same context. This probably is not a problem, but it's better to mention this just in case
                {
                    epdmFields.AddElement(fld.Name, fld);
                }
            }
            return epdmFields;
        }
    }
}
