/*
 * Creates the gadget on the first Gadget read through the subclass factory, links it back to this
 * plugin, then returns the cached instance.
 */
namespace mm50simple
{
    public abstract class mmPluginWithPanel : mmPluginBase
    {
        protected abstract mmGadgetFromPlugin xGetGadget();

        public mmGadgetFromPlugin Gadget
        {
            get
            {
                if ( xGadget == null )
                {
                    xGadget = xGetGadget();
                    xGadget.mmPlugin = this;
                }
                return xGadget;
            }
        }

        private mmGadgetFromPlugin xGadget = null;
    }
}
