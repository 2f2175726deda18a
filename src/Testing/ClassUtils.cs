/*
 * Reflection helpers that check whether an object's runtime type has a property or field with a
 * given name. Property checks validate their arguments and can ignore case by lowercasing both
 * names and scanning the type's public properties. The field check also includes non-public
 * instance fields and ignores case by default.
 */
using System;
using System.Reflection;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace Testing
{
    public sealed class ClassUtils
    {
        private ClassUtils()
        {
            
        }
        
        /// <summary>
        /// Type.GetProperty(string) finds only public properties and compares names
        /// case-sensitively.
        /// </summary>
        public static bool isPropertyExists(string propertyName, object srcObject)
        {
            if (srcObject == null)
            {
                throw new ArgumentNullException("srcObject");
            }

            if (propertyName == null || propertyName == string.Empty || propertyName.Length==0)
            {
                throw new ArgumentException("Property name cannot be empty or null.");
            }

            Type type = srcObject.GetType();
            PropertyInfo info = type.GetProperty(propertyName);
            return (info != null) ;
        }

        /// <summary>
        /// With ignoreCase false this defers to the overload above; otherwise "NAME" matches a
        /// property named "Name".
        /// </summary>
        public static bool isPropertyExists(string propertyName, object srcObject, bool ignoreCase)
        {
            if (!ignoreCase)
                return isPropertyExists(propertyName, srcObject);

            if (srcObject == null)
            {
                throw new ArgumentNullException("srcObject");
            }

            if (propertyName == null || propertyName == string.Empty || propertyName.Length==0)
            {
                throw new ArgumentException("Property name cannot be empty or null.");
            }
            Type type = srcObject.GetType();
            PropertyInfo[] srcProperties = type.GetProperties();
            propertyName = propertyName.ToLower();
            foreach (PropertyInfo propertyInfo in srcProperties)
                if (propertyInfo.Name.ToLower().Equals(propertyName))
                    return true;
            return false;
        }
        
        /// <summary>
        /// Static fields are excluded, and private fields declared in base classes are not returned
        /// by GetFields. A null srcObject throws NullReferenceException instead of
        /// ArgumentNullException.
        /// </summary>
        public static bool isFieldExists(object srcObject, string memberName, bool ignoreCase=true)
        {
            FieldInfo[] infos = srcObject.GetType().GetFields(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (FieldInfo memberInfo in infos)
            {
                if (ignoreCase)
                {
                    if (memberInfo.Name.ToLower() == memberName.ToLower())
                        return true;
                }
                else
                {
                    if (memberInfo.Name == memberName)
                        return true;
                }
            }
            return false;
        }
    }
}
