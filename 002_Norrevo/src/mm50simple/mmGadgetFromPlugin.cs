namespace mm50simple
{
    /// <summary>
    /// The panel that a plugin hands over; mmPluginWithPanel links it back to its plugin.
    /// </summary>
    public class mmGadgetFromPlugin : mmGadgetBase
    {
        public mmPluginBase mmPlugin = null;
    }
}
