/*
 * Base UserControl whose virtual doInit and doShow do nothing, so subclasses override only the
 * steps they need.
 */
using System.Windows.Forms;

namespace mm50simple
{
    public class mmGadgetBase : UserControl
    {
        public virtual void doInit()
        {

        }
        public virtual void doShow(mm団体 dn, int mm対象年度)
        {
            
        }
    }
}
