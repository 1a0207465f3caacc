/*
 * Reflection helpers for config classes: the executing assembly's types are listed once and cached
 * for name and subclass lookups, and SetupDefaultVaues gives a config object's
 * ConfigurationAttribute-marked properties their starting values according to their type.
 */
using SW.Common.Configs.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SW.Common.Configs
{
    public class ConfigReflectionHelper
    {
        /// <summary>
        /// Filled on the first GetAllClasses call and reused after that; types from other
        /// assemblies never appear in it.
        /// </summary>
        private static Type[] _allClasses;

        public static Type[] GetAllClasses()
        {
            if (_allClasses != null)
            {
                return _allClasses;
            }
            _allClasses = Assembly.GetExecutingAssembly().GetTypes();
            return _allClasses;
        }

        public static object GetDefault(Type t)
        {
            // Builds GetDefault<T> for the runtime type and invokes it, so int gives 0, bool gives
            // false, and any reference type gives null.
            Func<object> f = GetDefault<object>;
            return f.Method.GetGenericMethodDefinition()
               .MakeGenericMethod(t)
               .Invoke(null, null);
        }
        private static T GetDefault<T>()
        {
            return default(T);
        }

        public static void SetupDefaultVaues(object configClass, Type configType)
        {
            var props = configType.GetProperties().Where(p => p.GetCustomAttributes(typeof(ConfigurationAttribute), true).Length > 0);
            foreach(var prop in props)
            {
                if (!prop.CanWrite)
                {
                    continue;
                }

                var propertyType = prop.PropertyType;
                // With a DefaultValue, that value is converted to the property type, e.g.
                // DefaultValue=false on a bool gives false; without one, strings become "" and
                // other primitives are left untouched.
                if (propertyType.IsPrimitive || propertyType == typeof(string)) //It means it's a property
                {
                    var attr = prop.GetCustomAttributes(typeof(ConfigurationAttribute), true).FirstOrDefault() as ConfigurationAttribute;
                    if (attr.DefaultValue != null)
                    {
                        prop.SetValue(configClass, Convert.ChangeType(attr.DefaultValue,prop.PropertyType), null);
                    }
                    else if (propertyType == typeof(string))
                    {
                        prop.SetValue(configClass, "", null);
                    }
                }
                else if (propertyType.IsClass && propertyType.IsSubclassOf(typeof(Elements.BasicConfigCollection)))
                {
                    // Collection properties always get a new empty instance, replacing any earlier
                    // value.
                    prop.SetValue(configClass, Activator.CreateInstance(propertyType), null);
                }
                else if (propertyType.IsClass && propertyType.IsSubclassOf(typeof(Elements.BasicConfigElement)) &&
                    !((prop.GetCustomAttributes(typeof(ConfigurationAttribute), true).FirstOrDefault() as ConfigurationAttribute).IsNullable))
                {
                    // Element properties are created only when IsNullable is false; nullable ones,
                    // the default, keep their current value.
                    var val = Activator.CreateInstance(propertyType);
                    prop.SetValue(configClass, val, null);
                }
            }
        }


        public static IEnumerable<Type> GetSubclasses(Type parentType)
        {
            return GetAllClasses().Where(t => t.IsSubclassOf(parentType));
        }

        public static Type GetTypeByName(string typeName)
        {
            // Compares the simple Name case-sensitively and returns the first match or null.
            return GetAllClasses().FirstOrDefault(t => t.Name.Equals(typeName));
        }
    }
}
