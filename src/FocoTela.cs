/*
 * Holds where screen focus should go: an optional tab page within a tab control and an optional
 * control, both applied by Focus. Retorno can carry one through its FocoTela constructor.
 */
using System.Windows.Forms;

namespace Uteis.Comum
{
    public class FocoTela
    {
        public TabControl iTabControl { get; set; }
        public TabPage iTabPageFoco { get; set; }
        public Control iObjetoFoco { get; set; }

        public FocoTela(Control aObjetoFoco)
        {
            iObjetoFoco = aObjetoFoco;
        }

        public FocoTela(TabControl aTabControl, TabPage aTabPageFoco)
        {
            iTabControl = aTabControl;
            iTabPageFoco = aTabPageFoco;
        }

        public FocoTela(TabControl aTabControl, TabPage aTabPageFoco, Control aObjetoFoco)
        {
            iTabControl = aTabControl;
            iTabPageFoco = aTabPageFoco;
            iObjetoFoco = aObjetoFoco;
        }

        public void Focus()
        {
            // The page is selected first because a control on an unselected tab page is not
            // visible and cannot take focus. Each step is skipped when its part is null.
            if (iTabControl != null && iTabPageFoco != null)
            {
                iTabControl.SelectedTab = iTabPageFoco;
            }

            if (iObjetoFoco != null)
            {
                iObjetoFoco.Focus();
            }
        }
    }
}
