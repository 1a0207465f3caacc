/*
 * Keyed store of configuration elements that the provider fills during deserialization and walks
 * during serialization. Elements live in one string-keyed dictionary. The enumerator and
 * GetElementsList hand out copies of its values. FindCollectionPrimaryKey tells the provider which
 * element property supplies each key.
 */
using Linq = System.Linq.Enumerable;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SW.Common.Configs.Attributes;
using System.Reflection;
using System;

namespace SW.Common.Configs.Elements
{
	public abstract class BasicConfigCollection : IEnumerable
	{

		public abstract BasicConfigElement CreateNewElement();

		private Dictionary<string, BasicConfigElement> _configElements = new Dictionary<string, BasicConfigElement>();

		protected BasicConfigCollection() 
		{
			ConfigReflectionHelper.SetupDefaultVaues(this, GetType());

		}

		/// <summary>
		/// Exposes the elements dictionary
		/// </summary>
		public Dictionary<string, BasicConfigElement> ConfigElements
		{
			get
			{
				return _configElements;
			}
		}

		public List<BasicConfigElement> GetElementsList()
		{
			// Copies the values into a new list, so callers and the enumerator can add or remove
			// keys while looping without breaking the iteration.
			return Linq.ToList(_configElements.Values);
		}

		public void AddElement(string key, BasicConfigElement element)
		{
			// Indexer assignment overwrites an existing key instead of throwing, so a duplicate
			// key keeps only the last element added.
			_configElements[key] = element;
		}

		public bool RemoveElement(string key)
		{
			return _configElements.Remove(key);
		}

		public BasicConfigElement GetElement(string key)
		{
			BasicConfigElement element = null;
			// A missing key yields null rather than an exception, and the indexer relies on this.
			if (!_configElements.TryGetValue(key, out element))
			{
				return null;
			}
			return element;
		}

		/// <summary>
		/// Allows access to all collection elements by key
		/// </summary>
		public BasicConfigElement this[string key]
		{
			get
			{
				return GetElement(key);
			}
		}

		/// <summary>
		/// Returns the first attributed property whose ConfigurationAttribute has IsPrimaryKey set,
		/// or null when none does.
		/// </summary>
		public static PropertyInfo FindCollectionPrimaryKey(Type collectionElementType)
		{
			PropertyInfo propertyPrimaryKey = null;
			foreach (PropertyInfo prop in collectionElementType.GetProperties().Where(prop => prop.GetCustomAttributes(typeof(ConfigurationAttribute), true).Length > 0))
			{
				if (Linq.FirstOrDefault(prop.GetCustomAttributes(typeof(ConfigurationAttribute), true), attr => (attr as ConfigurationAttribute).IsPrimaryKey) != null)
				{
					propertyPrimaryKey = prop;
					break;
				}
			}

			return propertyPrimaryKey;
		}


		public IEnumerator GetEnumerator()
		{
			return GetElementsList().GetEnumerator();
		}


		public virtual void PostDeserialize()
		{
			//Allows to execute actions after deserialization for a class
		}
	}
}
