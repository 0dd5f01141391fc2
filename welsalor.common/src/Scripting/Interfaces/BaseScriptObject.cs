/*
 * A serializable base with an integer Id and an OnLoad event, which Load raises; with no handler
 * attached, Load does nothing.
 */
using welsalor.common.Scripting.Attributes;

namespace welsalor.common.Scripting.Interfaces
{
    [System.Serializable]
    public class BaseScriptObject
    {
        public int Id { get; set; }

        [ScriptTrigger("When the object is loaded")]
        public event System.Action OnLoad;

        public void Load()
        {
            if (OnLoad != null)
            {
                OnLoad();
            }
        }
    }
}
