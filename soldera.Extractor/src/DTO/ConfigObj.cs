/*
 * Base for configuration sections read from XML. The string attribute Enabled backs the IsEnabled
 * flag. DeepCopyEnableValue uses reflection to push this object's flag onto every non-null
 * property whose type derives from ConfigObj, then recurses into each of them.
 */
using System.Linq;
using System.Xml.Serialization;

namespace soldera.Extractor.DTO
{
    public abstract class ConfigObj
    {
        [XmlIgnore]
        public bool IsEnabled
        {
            get
            {
                // A missing or empty attribute counts as enabled. Any text other than "1", such as
                // "0" or "true", counts as disabled.
                return string.IsNullOrEmpty(Enabled) || Enabled == "1";
            }
            set
            {
                Enabled = value ? "1" : "0"; 
            }
        }

        [XmlAttribute]
        public string Enabled;

        public void DeepCopyEnableValue()
        {
            // Only properties are walked. Public fields of a subclass are never visited, even when
            // their type derives from ConfigObj.
            foreach (var propertyInfo in GetType().GetProperties().Where(p => p.PropertyType.IsSubclassOf(typeof(ConfigObj))))
            {
                var obj = (ConfigObj)new Util.GeneralResAdapter.FastProperty(propertyInfo).Get(this);
                if (obj != null)
                {
                    obj.IsEnabled = IsEnabled;
                    obj.DeepCopyEnableValue();
                }
            }
        }

        public void DeepDisable()
        {
            // The order matters: the flag is cleared first so the copy below spreads false to the
            // whole tree.
            IsEnabled = false;
            DeepCopyEnableValue();
        }
    }
}
