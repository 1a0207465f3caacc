namespace SW.Common.Configs.Elements
{
	public class BasicConfigElement
	{
		public BasicConfigElement()
		{
			// Defaults are set before deserialization fills values, so XML only overrides what it
			// contains.
			ConfigReflectionHelper.SetupDefaultVaues(this, GetType());
		}

		/// <summary>
		/// Allows to execute actions after deserialization for a class
		/// </summary>
		public virtual void PostDeserialize()
		{
		}
	}
}
