using System.Linq;
using SW.Common.Configs.Attributes;

namespace SW.Common.Configs.Elements
{
	public class BasicConfigSection
	{
		public BasicConfigSection()
		{
			// Runs before loading, so any setting missing from stored XML keeps its default.
			ConfigReflectionHelper.SetupDefaultVaues(this, GetType());
		}

		/// <summary>
		/// Written as an attribute on the section root like any other mapped string property.
		/// </summary>
		[Configuration("ConfigVersion")]
		public string ConfigVersion { get; set; }


		/// <summary>
		/// Returns null when the attribute is missing; SerializeSectionToString turns that into an
		/// exception.
		/// </summary>
		public string GetSectionName()
		{
			ConfigurationSectionAttribute attribute = GetType().GetCustomAttributes(typeof(ConfigurationSectionAttribute), true).FirstOrDefault() as ConfigurationSectionAttribute;
			if (attribute == null)
			{
				return null;
			}

			return attribute.SectionName;
		}

		/// <summary>
		/// Allows to execute actions before serialization for a class
		/// </summary>
		public virtual void PreSerialize()
		{
			//Set config version to the newest on save
			ConfigVersion = "2025.SP02";
		}

		/// <summary>
		/// Allows to execute actions after deserialization for a class
		/// </summary>
		public virtual void PostDeserialize()
		{
		}
	}
}
