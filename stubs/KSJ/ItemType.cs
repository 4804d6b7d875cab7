// Replacement of the KSJ SDK's item types: typed property sets written to elements as EC instances, found again by class.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;

namespace KSJ.SDK.PlatformNET.Core
{
    /// <summary>
    /// Base of an item type: the public string properties of the derived class are the properties of
    /// its EC instance, whose class name is the derived class's name.
    /// </summary>
    public abstract class KSJItemTypeBase
    {
        IDgnECInstance instance;

        protected KSJItemTypeBase(Element element)
        {
            ItemTypeElement = element;
            if (element != null)
                Read(element.Instances.Find(i => i.ClassName == GetType().Name));
        }

        protected KSJItemTypeBase(IDgnECInstance instance)
        {
            ItemTypeElement = instance.Element;
            Read(instance);
        }

        public Element ItemTypeElement { get; private set; }

        IEnumerable<PropertyInfo> Properties()
        {
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.PropertyType == typeof(string) && p.CanWrite);
        }

        void Read(IDgnECInstance found)
        {
            instance = found;
            if (found == null)
                return;
            foreach (var p in Properties())
            {
                string value;
                if (found.Properties.TryGetValue(p.Name, out value))
                    p.SetValue(this, value);
            }
        }

        /// <summary>Writes the set properties to the element's instance of this class, adding it when missing.</summary>
        public void Attach()
        {
            if (ItemTypeElement == null)
                return;
            if (instance == null)
            {
                instance = ItemTypeElement.Instances.Find(i => i.ClassName == GetType().Name);
                if (instance == null)
                {
                    var created = new DgnECInstance { ClassName = GetType().Name, Element = ItemTypeElement };
                    ItemTypeElement.Instances.Add(created);
                    instance = created;
                }
            }
            foreach (var p in Properties())
            {
                var value = (string)p.GetValue(this);
                if (value != null)
                    instance.Properties[p.Name] = value;
            }
        }

        /// <summary>Lets go of the instance; the values read stay on this object.</summary>
        public void Detach()
        {
            instance = null;
        }
    }
}

namespace KSJ.SDK.PlatformNET.ItemType
{
    public static class KSJItemType
    {
        /// <summary>The instances of item type T on the model's elements.</summary>
        public static List<IDgnECInstance> FindAllInstance<T>(this DgnModel model)
        {
            return model.Elements.SelectMany(e => e.Instances).Where(i => i.ClassName == typeof(T).Name).Cast<IDgnECInstance>().ToList();
        }
    }
}

namespace KSJ.SDK.PlatformNET.Enum
{
    public static class KSJEnum
    {
        /// <summary>The Description of the value: the first of its names that carries one, else its name.</summary>
        public static string GetDescrption(System.Enum value)
        {
            foreach (var field in value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var description = field.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();
                if (description != null && field.GetValue(null).Equals(value))
                    return description.Description;
            }
            return value.ToString();
        }
    }
}
