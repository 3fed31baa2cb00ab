/*
 * Builds dotted configuration paths as a tree of ConfigItem nodes below a ConfigComponent root,
 * and loads, saves, checks or deletes the entry each path names through the root's ConfigHandler.
 * A child stores only its own name and its parent. The component key and the handler are fetched
 * by walking up to the root, and the item key is joined from every name on the way.
 */
using System.Collections.Generic;

namespace PELTELOR.ElreVia.DeviceCommunicationEditor.GatewayConfig
{
    public class ConfigItem
    {
        protected string name;
        ConfigItem parent;

        public ConfigItem this[string name]
        {
            // A new child is created on every access and nothing is cached, so two lookups with
            // the same name return separate but equivalent objects.
            get { return new ConfigItem() { name = name, parent = this }; }
        }

        public ConfigItem this[int index]
        {
            // Indexes by the decimal text of index, so item[3] names the same path as item["3"].
            get { return this[index.ToString()]; }
        }

        /// <summary>
        /// returns the config string with the given
        /// Component and Item key
        /// returns null if not found
        /// </summary>
        public string Load()
        {
            return ConfigHandler.readValue(this);
        }

        public List<string> LoadIndexList(int startIndex)
        {
            List<string> retVal = new List<string>();
            int pos = startIndex;
            string item = null;
            // Reads the children startIndex, startIndex+1 and so on until a read returns null, so
            // a gap ends the list. With startIndex 1 and entries 1, 2 and 4 present, only the
            // values of 1 and 2 come back. A failed request also ends the list.
            while ((item = ConfigHandler.readValue(this[pos++])) != null)
            {
                retVal.Add(item);
            }
            return retVal;
        }

        protected virtual ConfigHandler ConfigHandler
        {
            get
            {
                // The base getters follow parent upward; an item built directly and not reached
                // from a ConfigComponent has a null parent and throws NullReferenceException here.
                return parent.ConfigHandler;
            }
        }

        public virtual string ComponentKey
        {
            get
            {
                return parent.ComponentKey;
            }
        }

        public virtual string ItemKey
        {
            get
            {
                string key = parent.ItemKey;
                // The root's key is empty, so no dot is added below it: root["a"]["b"][2] yields
                // "a.b.2".
                if (key != string.Empty)
                {
                    key += '.';
                }
                return key + name;
            }
        }

        public int LoadInt()
        {
            // Returns 0 for a missing entry as well as for a stored 0.
            return ConfigHandler.readIntValue(this);
        }

        internal void Save(string value)
        {
            // Passing null removes the entry instead of writing an empty value.
            ConfigHandler.writeValue(this, value);
        }

        internal void Save(int value)
        {
            ConfigHandler.writeValue(this, value.ToString());
        }

        internal void Delete()
        {
            ConfigHandler.Delete(this);
        }

        internal bool CheckExists()
        {
            return ConfigHandler.CheckExists(this);
        }
    }


    /// <summary>
    /// The root config item 
    /// </summary>
    public class ConfigComponent : ConfigItem
    {
        string componentName;
        ConfigHandler configHandler;

        public ConfigComponent(ConfigHandler configHandler, string componentName)
        {
            this.configHandler = configHandler;
            this.componentName = componentName;
            // The root's name never appears in a path, because ItemKey is overridden to return an
            // empty string.
            this.name = string.Empty;
        }

        public override string ComponentKey
        {
            get
            {
                return componentName;
            }
        }

        public override string ItemKey
        {
            get
            {
                return string.Empty;
            }
        }

        protected override ConfigHandler ConfigHandler
        {
            get
            {
                return configHandler;
            }
        }
    }
}
