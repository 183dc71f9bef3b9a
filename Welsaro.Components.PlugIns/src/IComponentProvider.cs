/*
 * Contract for loading a named configuration section, then resolving components by name.
 */
namespace Welsaro.Components.PlugIns
{
    public interface IComponentProvider
    {
        void Load(string sectionName);
        /// <summary>
        /// Returns object rather than T, so callers must cast.
        /// </summary>
        object GetComponent<T>(string name);
    }
}
