/*
 * Converts configuration section objects to and from XML by reflection, and leaves raw string
 * storage to subclasses. Loading runs LoadConfigAsString, finds the section class whose
 * ConfigurationSectionAttribute matches the name, picks the matching XML element and rebuilds the
 * object tree with ReadAndSetClassProperties. Saving runs PreSerialize and SaveClassProperties to
 * build the XML, then hands the text to SaveConfig. Only properties marked with
 * ConfigurationAttribute take part: primitives and strings map to XML attributes,
 * BasicConfigElement subclasses to child tags, and BasicConfigCollection subclasses to a child tag
 * whose children are the elements.
 */
using Linq=System.Linq.Enumerable;
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.Xml.Linq;
using SW.Common.Configs.Attributes;
using SW.Common.Configs.Elements;

namespace SW.Common.Configs.Providers
{
	public abstract class BasicConfigProvider
	{
		public object ConfigStorage { get; set; }

		public BasicConfigProvider(object configStorage)
		{
			// A null storage becomes an empty string, so subclasses can call
			// ConfigStorage.ToString() without a null check.
			ConfigStorage = configStorage != null ? configStorage : string.Empty;
		}

		public BasicConfigSection LoadConfigSection(string sourceName, string sectionName)
		{
			//Load config into string
			string configFileAsString = LoadConfigAsString(sourceName);

			//Read string with serialized config
			if (!string.IsNullOrWhiteSpace(configFileAsString))
			{
				//Use XLinq to deserialize config from XML
				return DeserializeSectionFromString(configFileAsString, sectionName);
			}
			// Empty or whitespace-only content yields null, whereas content that lacks the section
			// throws in DeserializeSectionFromString.
			return null;
		}
		
		public abstract string LoadConfigAsString(string sourceName);
		
		public string SerializeSectionToString(BasicConfigSection section)
		{
			string sectionName = section.GetSectionName();
			//Check section class has attribute set and it is not empty
			if (string.IsNullOrWhiteSpace(sectionName))
			{
				// Without a section name there is no name for the root tag, and an XElement cannot
				// be created from an empty name.
				throw new ArgumentException($"Section class {section.GetType().Name}  does not have section attribute or section name is empty. Please verify configuration");
			}

			XElement root = new XElement(sectionName);

			//Update config version before serialazing config
			section.PreSerialize();

			//Serialze all config classes	
			SaveClassProperties(section, root);

			// XElement.ToString gives indented XML without an XML declaration.
			return root.ToString();
		}

		public BasicConfigSection DeserializeSectionFromString(string sourceString, string sectionName)
		{
			// The class is looked up before the XML is parsed, so an unknown section name throws
			// even when the XML is valid.
			Type type = FindConfigSectionClassByName(sectionName);

			//Load section form XML string
			XElement xmlSection = XElement.Load(new MemoryStream(Encoding.UTF8.GetBytes(sourceString)));

			//The root config tag may be named as a section
			XElement sectionContainer = (xmlSection.Name.LocalName.Equals(sectionName)) ? xmlSection : xmlSection.Elements().FirstOrDefault(section => section.Name.LocalName.Equals(sectionName, StringComparison.OrdinalIgnoreCase));

			// The root is matched by exact, case-sensitive name, while child sections are matched
			// ignoring case and the first match wins. For example, with sectionName Main, a root
			// <Main> is itself the section, while a root <Config> holding <main> uses that child.
			if (sectionContainer == null)
			{
				throw new ArgumentException($"Section {sectionName} is not found in the configuration");
			}

			if (ReadAndSetClassProperties(type, sectionContainer) is BasicConfigSection section)
			{
				section.PostDeserialize();
				return section;
			}
			return null;
		}
		

		/// <summary>
		/// Method recursively serializes properties of the instance to XML
		/// Supports prmitive types, strings, BasicConfigElement, BasicConfigCollection
		/// Class properties should be covered with attribute ConfigurationAttribute
		/// </summary>
		void SaveClassProperties(object classInstance, XElement root)
		{
			var properties = classInstance.GetType().GetProperties().Where(p => p.GetCustomAttributes(typeof(ConfigurationAttribute), true).Length > 0);
			foreach (PropertyInfo prop in properties)
			{
				if (prop.CanRead)
				{
					Type propType = prop.PropertyType;
					object propValue = prop.GetValue(classInstance, null);
					string propertyNameInConfig = Linq.FirstOrDefault(prop.GetCustomAttributes(typeof(ConfigurationAttribute), true)) is ConfigurationAttribute attribute ? attribute.Name : null;

					// Types that fall through all three branches, such as enums, DateTime or
					// nullable values, are not written at all.
					if (propType.IsPrimitive || propType == typeof(string))
					{
						// Null strings produce no attribute, so on load the property keeps the
						// value it had after construction.
						if (propValue != null)
						{
							root.Add(new XAttribute(propertyNameInConfig, propValue));
						}
					}
					else if (propType.IsClass && propType.IsSubclassOf(typeof(BasicConfigElement)))
					{
						if (propValue != null)
						{
							//Child tag is added to root before calling SaveClassProperties, to maintain structure
							XElement configSettings = new XElement(propertyNameInConfig);
							root.Add(configSettings);
							SaveClassProperties(propValue, configSettings);
						}
					}
					else if (propType.IsClass && propType.IsSubclassOf(typeof(BasicConfigCollection)))
					{
						object[] collectionAttributes = propType.GetCustomAttributes(typeof(ConfigCollection), true);
						// If the collection type lacks ConfigCollection, the property is skipped
						// silently.
						if (Linq.FirstOrDefault(collectionAttributes) is ConfigCollection attribute1)
						{
							//Verify the collection element of such type exists
							string elementTypeName = attribute1.ElementsTypeName;
							string elementsTagName = attribute1.ElementsTagName;
							// Only the element type name is checked here. The primary key is
							// required only when reading, so a collection without one saves but
							// throws on load.
							if (ConfigReflectionHelper.GetTypeByName(elementTypeName) == null)
							{
								throw new ArgumentException($"Collection element type {elementTypeName} is not defined in the code. Please verify configuration");
							}

							if (prop.GetValue(classInstance, null) is BasicConfigCollection collection)
							{
								//Do not serialzie empty collections
								if (collection.GetElementsList().Count > 0)
								{
									// The collection's own attributed properties become attributes
									// of this tag, and each element becomes a child named by
									// ElementsTagName. Keys are not written, because on load they
									// come back from the primary key property.
									XElement configCollection = new XElement(propertyNameInConfig);

									root.Add(configCollection);

									//Get class properties	
									SaveClassProperties(collection, configCollection);

									//Iterate all collection elements, serialize as XML
									foreach (var item in collection)
									{
										XElement collectionElement = new XElement(elementsTagName);
										configCollection.Add(collectionElement);

										SaveClassProperties(item, collectionElement);										
									}
								}
							}
						}
					}
				}
			}
		}

		public void SaveConfigSection(string sourceName, BasicConfigSection section)
		{
			SaveConfig(sourceName, SerializeSectionToString(section));
		}

		public abstract void SaveConfig(string sourceName, string sectonString);


		/// <summary>
		/// Method recursively reads setting values in XML configuration classes
		/// Supports prmitive types, strings, BasicConfigElement, BasicConfigCollection
		/// Class properties should be covered with attribute ConfigurationAttribute
		/// </summary>
		object ReadAndSetClassProperties(Type classType, XElement root)
		{
			// Needs a public parameterless constructor, and anything missing from the XML keeps
			// whatever value construction gave it.
			object instance = Activator.CreateInstance(classType);
			var properties = classType.GetProperties().Where(p => p.GetCustomAttributes(typeof(ConfigurationAttribute), true).Length > 0);

			foreach (PropertyInfo property in properties)
			{
				// Read-only properties are skipped here, so they are written on save but never
				// restored.
				if (property.CanWrite)
				{
					Type propType = property.PropertyType;

					ConfigurationAttribute attribute = Linq.FirstOrDefault(property.GetCustomAttributes(typeof(ConfigurationAttribute), true)) as ConfigurationAttribute;
					string propertyNameInConfig = attribute.Name;

					//1. Check property has tag with the name set in configuration
					if (propType.IsPrimitive || propType == typeof(string))
					{
						// Attribute names match ignoring case, and a missing attribute leaves the
						// property untouched.
						XAttribute propertyAttribute = root.Attributes().FirstOrDefault(attr => attr.Name.LocalName.Equals(propertyNameInConfig, StringComparison.OrdinalIgnoreCase));
						if (propertyAttribute != null)
						{
							SetPropertyValue(property, instance, propertyAttribute.Value);
						}
					}
					else if (propType.IsClass && propType.IsSubclassOf(typeof(BasicConfigElement)))
					{
						// Recurses into the child tag; a missing tag leaves the property as
						// constructed.
						XElement propertyTag = root.Elements().FirstOrDefault(tag => tag.Name.LocalName.Equals(propertyNameInConfig, StringComparison.OrdinalIgnoreCase));
						if (propertyTag != null)
						{
							object settingsClass = ReadAndSetClassProperties(propType, propertyTag);

							property.SetValue(instance, settingsClass, null);
						}

					}
					else if (propType.IsClass && propType.IsSubclassOf(typeof(BasicConfigCollection)))
					{
						string collectionElementTagName = null;

						object[] collectionAttributes = propType.GetCustomAttributes(typeof(ConfigCollection), true);
						if (Linq.FirstOrDefault(collectionAttributes) is ConfigCollection attribute1)
						{
							string elementTypeName = attribute1.ElementsTypeName;
							collectionElementTagName = attribute1.ElementsTagName;

							Type elementType = ConfigReflectionHelper.GetTypeByName(elementTypeName);
							if (elementType == null)
							{
								throw new ArgumentException($"Collection element type {elementTypeName} is not defined in the code. Please verify configuration");
							}

							PropertyInfo primaryKey = null;
							// The key is resolved before the XML is read, so a collection type
							// without a primary key throws even when its tag is absent.
							primaryKey = BasicConfigCollection.FindCollectionPrimaryKey(elementType);

							if (primaryKey == null)
							{
								throw new ArgumentException($"Primary key for collection element {collectionElementTagName} is not set. Verify the configuration");
							}

							//Load all collection elements
							XElement collectionContainer = root.Elements().FirstOrDefault(tag => tag.Name.LocalName.Equals(propertyNameInConfig, StringComparison.OrdinalIgnoreCase));
							if (collectionContainer != null )
							{
								// This recursive call also runs the collection's PostDeserialize,
								// which therefore happens before any of the elements below are
								// added.
								object collectionClass = ReadAndSetClassProperties(propType, collectionContainer);

								property.SetValue(instance, collectionClass, null);

								XElement collectionItemsContainer = root.Elements().FirstOrDefault(elem => elem.Name.LocalName.Equals($"{propertyNameInConfig}"));

								if (collectionItemsContainer != null)
								{
									//Add all collection elements
									foreach (XElement collection in collectionItemsContainer.Elements().Where(tag => tag.Name.LocalName.Equals(collectionElementTagName, StringComparison.OrdinalIgnoreCase)))
									{
										// Each element is keyed by the string form of its primary
										// key value. For example, two <Item Id="7"> tags in the
										// same collection leave only the second, because
										// AddElement overwrites.
										BasicConfigElement configElement = ReadAndSetClassProperties(elementType, collection) as BasicConfigElement;
										object pkValue = configElement.GetType().GetProperty(primaryKey.Name).GetValue(configElement, null);

										((BasicConfigCollection)collectionClass).AddElement(pkValue.ToString(), configElement);
									}
								}
							}
						}
					}
				}
			}
			
			//Execute postdeserialization actions to verify configuration settings
			((dynamic)instance).PostDeserialize();
			// By now PostDeserialize has run on this instance and on every nested element or
			// collection built by the recursion, children before their parent.
			return instance;
		}

		/// <summary>
		/// Conversion failures, such as non-numeric text for an int property, throw from
		/// Convert.ChangeType and abort the whole load.
		/// </summary>
		protected void SetPropertyValue(PropertyInfo property, object objectInstance, string value)
		{
			// Convert.ChangeType uses the invariant culture, matching the format written by
			// XAttribute, so numbers parse the same across locales.
			property.SetValue(objectInstance, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture), null);
		}

		protected Type FindConfigSectionClassByName(string sectionName)
		{
			IEnumerable<Type> configSectionClassTypes = ConfigReflectionHelper.GetSubclasses(typeof(BasicConfigSection));		
			Type type = null;
			foreach (Type classType in configSectionClassTypes)
			{
				// The name comparison is exact and case-sensitive, and the first matching subclass
				// wins.
				if (Linq.FirstOrDefault(classType.GetCustomAttributes(typeof(ConfigurationSectionAttribute), true)) is ConfigurationSectionAttribute sectionAttribute)
				{
					//Find a class with the section name
					if (sectionAttribute.SectionName.Equals(sectionName))
					{
						type = classType;
						break;
					}
				}
			}

			if (type == null)
			{
				throw new ArgumentException($"Cannot read config section with name {sectionName}. Verify attribute ConfigurationSectionAttribute is set and section subclasses BasicConfigSection");
			}

			return type;
		}

	}
}
