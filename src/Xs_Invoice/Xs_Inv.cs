/*
 * Opens the sales invoice window as a child of a host form. Each of the four public methods
 * creates a new Xs_Invoice, gives it its own bill code string, attaches it to MdiParent and shows
 * it. Every call opens another window, even if one is already open.
 */
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using ZENLEREX.Client.Xs.InvoiceGoldTax;
using ZENLEREX.Win.Frm;

namespace ZENLEREX.Client.Xs
{
    public class Xs_Inv :IShowForm
    {
        /// <summary>
        /// Typed as object, so any value can be stored here; it is only cast to Form when a window
        /// opens.
        /// </summary>
        private object _MdiParent;

        public Xs_Inv()
        {
        }

        /// <summary>
        /// 父窗口
        /// </summary>
        public object MdiParent
        {
            get { return _MdiParent; }
            set { _MdiParent = value; }
        }

        /// <summary>
        /// 销售开票窗体展示
        /// </summary>
        public void Invoice()
        {
            Xs_Invoice frm = new Xs_Invoice();
            frm.BillIdNumberCode = "1460";
            // The cast throws InvalidCastException if MdiParent holds anything other than a Form
            // or null.
            frm.MdiParent = (Form)MdiParent;
            frm.Show();
        }
        public void CommonInvRedBill()
        {
            Xs_Invoice frm = new Xs_Invoice();
            frm.BillIdNumberCode = "1461";
            frm.MdiParent = (Form)MdiParent;
            frm.Show();
        }

        public void SpecialInvBill()
        {
            Xs_Invoice frm = new Xs_Invoice();
            frm.BillIdNumberCode = "1462";
            frm.MdiParent = (Form)MdiParent;
            frm.Show();
        }

        public void SpecialInvRedBill()
        {
            Xs_Invoice frm = new Xs_Invoice();
            frm.BillIdNumberCode = "1463";
            frm.MdiParent = (Form)MdiParent;
            frm.Show();
        }
    }
}
