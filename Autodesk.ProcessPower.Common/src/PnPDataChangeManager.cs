/*
 * Base for change managers: it stores the PnPMap passed to its constructor and returns it through
 * the virtual Map property.
 */
using ClosedXML.Excel;

namespace Autodesk.ProcessPower.Common
{
	/// <summary>
	/// Summary description for PnPDataChangeManager.
	/// </summary>
	public abstract class PnPDataChangeManager
	{
        private PnPMap m_map;

        public PnPDataChangeManager(PnPMap map)
        {
            m_map = map;
        }

        public virtual PnPMap Map
        {
            get
            {
                return m_map;
            }
        }
	}
}
