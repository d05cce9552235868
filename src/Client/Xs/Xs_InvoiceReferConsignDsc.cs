/*
 * A pick-list dialog that fetches bill lines from the web service into a grid, lets the user tick
 * lines and edit quantities, and returns the grid's table through SelectData. The Load handler
 * caches the grid in _GridInput, so the other handlers depend on Load having run first. The query
 * button fills the grid and locks the subtotal ("小计") and total ("合计") rows. Each cell edit
 * recalculates the row's assist quantity, its money and tax amounts and their AccRate-scaled
 * copies, then its subtotal and the total. OK rejects negative subtotals and ticked summary rows,
 * then unlocks the rows and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using ZENLEREX.Win.Common;
using ZENLEREX.Win.Frm;


namespace ZENLEREX.Client.Xs
{
    /// <summary>
    /// Relies on the base form for the buttons, GridName, SelectColumnName, SelectData and the
    /// ButtonClick and InputGridCellEditChange events.
    /// </summary>
    public class Xs_InvoiceReferConsignDsc : FrmBillDataSourceConsult
    {
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Set only in the Load handler; every handler that uses it throws if Load has not run.
        /// </summary>
        private ZENLEREX.Win.UserControl.GridInput _GridInput = null;
        public Xs_InvoiceReferConsignDsc()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.AllSelectButton.Name = "AllSelectButton";
            this.AllClearButton.Name = "AllClearButton";
            this.OkButton.Name = "OkButton";
            this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
            this.CancelOperationButton.Name = "CancelOperationButton";
            this.QueryButton.Name = "QueryButton";
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(592, 325);
            this.InputTextStylesCode = "Xs_InvoiceReferConsignDsc";
            this.Name = "Xs_InvoiceReferConsignDsc";
            this.QueryReturnTableName = "ReturnTable";
            this.ServerQueryOperationObjectCode = "Xs_InvoiceReferConsign_Query";
            this.Text = "";
            this.InputGridCellEditChange += new ZENLEREX.Win.UserControl.GridInput.RowChangeEventHandler(this.Xs_InvoiceReferConsignDsc_InputGridCellEditChange);
            this.ButtonClick += new System.EventHandler(this.Xs_InvoiceReferConsignDsc_ButtonClick);
            this.Load += new System.EventHandler(this.Xs_InvoiceReferConsignDsc_Load);

        }

        //确定
        private void OkButton_Click(object sender, System.EventArgs e)
        {
            //判断小计数量是否为负
            int i = 0;
            // A negative subtotal stops OK; decimal.Parse throws if a subtotal's Quantity text is
            // not a number.
            for (i = _GridInput.Rows.Fixed; i < _GridInput.Rows.Count; i++)
            {
                if (_GridInput.Rows[i]["ConsignCode"] != null
                && _GridInput.Rows[i]["Quantity"] != null
                && _GridInput.Rows[i]["ConsignCode"].ToString().Trim() == "小计"
                && decimal.Parse(_GridInput.Rows[i]["Quantity"].ToString()) < 0)
                {
                    ZENLEREX.Win.Common.MessageWindow.Show("蓝字发票小计必需大于零！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            //判断是否选择小计和合计
            for (i = _GridInput.Rows.Fixed; i < _GridInput.Rows.Count; i++)
            {
                // Any Select text other than "False" counts as ticked, including an empty string.
                if (_GridInput.Rows[i]["Select"] != null
                    && _GridInput.Rows[i]["Select"].ToString().Trim() != "False")
                {
                    // ConsignCode is read here without a null check, so a ticked row must carry a
                    // code.
                    if (_GridInput.Rows[i]["ConsignCode"].ToString().Trim() == "小计"
                       || _GridInput.Rows[i]["ConsignCode"].ToString().Trim() == "合计"
                    )
                    {
                        ZENLEREX.Win.Common.MessageWindow.Show("合计行或小计行不允许选择！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
            }
            // Looks up the same grid as _GridInput and runs its own field validation; on failure
            // the dialog stays open.
            if (!((ZENLEREX.Win.UserControl.GridInput)FindControl(this.GridName)).DataValidity())
            {
                return;
            }

            //确认时解除行列锁定
            RowLock(false);
            // This is the grid's whole table, ticked or not, including the summary rows.
            DataTable dtGd = _GridInput.GridDataSource;
            // Only an empty table counts as no selection; the rows are locked again so the dialog
            // is back in its post-query state.
            if (dtGd.Rows.Count == 0)
            {
                //行解锁
                RowLock(true);
                ZENLEREX.Win.Common.MessageWindow.Show("请选定一条销售货单分录！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            //设置返回值的属性
            SelectData = new DataSet();
            // In ADO.NET a DataTable can belong to only one DataSet, so this Add throws if dtGd is
            // already in one.
            SelectData.Tables.Add(dtGd);
            this.Close();
        }

        //行列解锁
        private void RowLock(bool islock)
        {
            // Rows with a null ConsignCode are skipped and keep their editing state; with islock
            // false every coded row becomes editable.
            for (int i = _GridInput.Rows.Fixed; i < _GridInput.Rows.Count; i++)
            {
                if (_GridInput.Rows[i]["ConsignCode"] != null)
                {
                    if (islock)
                    {
                        if (_GridInput.Rows[i]["ConsignCode"].ToString().Trim() == "小计"
                            || _GridInput.Rows[i]["ConsignCode"].ToString().Trim() == "合计"
                        )
                        {
                            _GridInput.Rows[i].AllowEditing = false;
                        }
                        else
                        { _GridInput.Rows[i].AllowEditing = true; }
                    }
                    else
                    {
                        _GridInput.Rows[i].AllowEditing = true;
                    }
                }
            }

        }

        //小计合计
        private void RowSum(ZENLEREX.Win.UserControl.GridInput _GridInput, int curRow)
        {
            // Default bounds: if no summary row is found above, the block starts just after the
            // fixed rows; if none is found below, the last row takes the sum.
            int upperSumRow = _GridInput.Rows.Fixed - 1;
            int sumRow = _GridInput.Rows.Count - 1;
            int i = 0;
            // The upward search stops before the first data row, so a summary row in that position
            // is never taken as the upper bound.
            for (i = curRow; i > _GridInput.Rows.Fixed; i--)
            {
                if (_GridInput.Rows[i]["ConsignCode"].ToString().Trim() == "小计"
                    || _GridInput.Rows[i]["ConsignCode"].ToString().Trim() == "合计"
                )
                {
                    upperSumRow = i;
                    break;
                }
            }
            for (i = curRow; i < _GridInput.Rows.Count; i++)
            {
                if (_GridInput.Rows[i]["ConsignCode"].ToString().Trim() == "小计"
                    || _GridInput.Rows[i]["ConsignCode"].ToString().Trim() == "合计"
                )
                {
                    sumRow = i;
                    break;
                }
            }
            //小计处理
            decimal fQuantity = 0;
            decimal fWholeMoney = 0;
            // Example: with subtotal rows at 3 and 5, editing row 4 gives bounds 3 and 5, so only
            // row 4 is summed, and only if ticked, into row 5.
            for (i = upperSumRow + 1; i < sumRow; i++)
            {
                if (_GridInput.Rows[i]["Select"] != null
                    && bool.Parse(_GridInput.Rows[i]["Select"].ToString()))
                {
                    if (_GridInput[i, "Quantity"] != null)
                        fQuantity += decimal.Parse(_GridInput[i, "Quantity"].ToString());
                    if (_GridInput[i, "WholeMoney"] != null)
                        fWholeMoney += decimal.Parse(_GridInput[i, "WholeMoney"].ToString());
                }
            }
            // These writes raise no edit event here, so the recalculation does not repeat itself.
            _GridInput[sumRow, "Quantity"] = fQuantity;
            _GridInput[sumRow, "WholeMoney"] = fWholeMoney;

            // If no total row exists rowsAll stays 0, so the grand sum is written to row 0.
            int rowsAll = 0;
            fQuantity = 0;
            fWholeMoney = 0;
            // Adds every ticked row above the first total row, summary rows included if ticked.
            // Example: ticked lines of 2, 3 and 5 with unticked subtotals give a total Quantity of
            // 10.
            for (i = _GridInput.Rows.Fixed; i < _GridInput.Rows.Count; i++)
            {
                if (_GridInput.Rows[i]["ConsignCode"].ToString().Trim() == "合计")
                {
                    rowsAll = i;
                    break;
                }
                else
                {
                    if (_GridInput.Rows[i]["Select"] != null
                        && bool.Parse(_GridInput.Rows[i]["Select"].ToString()))
                    {
                        if (_GridInput[i, "Quantity"] != null)
                            fQuantity += decimal.Parse(_GridInput[i, "Quantity"].ToString());
                        if (_GridInput[i, "WholeMoney"] != null)
                            fWholeMoney += decimal.Parse(_GridInput[i, "WholeMoney"].ToString());
                    }
                }
            }
            _GridInput[rowsAll, "Quantity"] = fQuantity;
            _GridInput[rowsAll, "WholeMoney"] = fWholeMoney;
        }


        private void Xs_InvoiceReferConsignDsc_InputGridCellEditChange(object sender, ZENLEREX.Win.UserControl.GridInput.RowChangeEventArgs e)
        {
            ZENLEREX.Win.UserControl.GridInput gdInput = (ZENLEREX.Win.UserControl.GridInput)sender;
            // Only a Quantity edit changes the row's own values; edits to any column, such as a
            // Select tick, still reach RowSum below.
            if (e.ColumnName == "Quantity")
            {
                decimal fQuantity = 0;
                if (gdInput[e.Row, "Quantity"] != null)
                {
                    fQuantity = decimal.Parse(gdInput[e.Row, "Quantity"].ToString());
                }
                // A zero or empty quantity unticks the row and zeroes AssiQuantity;
                // GridChangePrice is not called, so its amounts keep their old values.
                if (fQuantity == 0)
                {
                    gdInput[e.Row, "Select"] = false;
                    gdInput[e.Row, "AssiQuantity"] = 0;//辅助数量
                }
                else
                {
                    // AssiQuantity is Quantity divided by ConverRate, passed through NumberDeci,
                    // e.g. 10 / 2 = 5; with no or zero ConverRate it is left unchanged.
                    if (gdInput[e.Row, "ConverRate"] != null
                        && decimal.Parse(gdInput[e.Row, "ConverRate"].ToString()) != 0)
                        gdInput[e.Row, "AssiQuantity"] = CommonFunction.NumberDeci(fQuantity / decimal.Parse(gdInput[e.Row, "ConverRate"].ToString()));//辅助数量
                    GridChangePrice(gdInput, e.Row, fQuantity);
                }
            }
            RowSum(gdInput, e.Row);
        }

        /// <summary>
        /// DecTemp only signals zero; the amounts are recalculated from the row's own Quantity
        /// cell.
        /// </summary>
        private void GridChangePrice(ZENLEREX.Win.UserControl.GridInput _GridInput, int IntRow, decimal DecTemp)
        {
            if (DecTemp == 0)
            {
                _GridInput[IntRow, "BillMoney"] = null;
                _GridInput[IntRow, "WholeMoney"] = null;
                _GridInput[IntRow, "TaxMoney"] = null;
            }
            else if (_GridInput[IntRow, "Quantity"] != null)
            {
                // WholeMoney is the tax-inclusive amount: TaxUnitPrice × Quantity, e.g. 11.7 × 10
                // = 117.
                if (_GridInput[IntRow, "TaxUnitPrice"] != null)
                    _GridInput[IntRow, "WholeMoney"] = CommonFunction.MoneyDeci(decimal.Parse(_GridInput[IntRow, "TaxUnitPrice"].ToString()) * decimal.Parse(_GridInput[IntRow, "Quantity"].ToString()));
                // The else binds to the TaxRate check: with a price and a rate, BillMoney = 10 ×
                // 11.7 / 1.17 = 100; with a price but no rate it equals WholeMoney; with no price
                // it is left unchanged.
                if (_GridInput[IntRow, "TaxUnitPrice"] != null)
                    if (_GridInput[IntRow, "TaxRate"] != null)
                        _GridInput[IntRow, "BillMoney"] = CommonFunction.MoneyDeci(decimal.Parse(_GridInput[IntRow, "Quantity"].ToString()) * (decimal.Parse(_GridInput[IntRow, "TaxUnitPrice"].ToString()) / (1 + decimal.Parse(_GridInput[IntRow, "TaxRate"].ToString()))));
                    else _GridInput[IntRow, "BillMoney"] = CommonFunction.MoneyDeci(decimal.Parse(_GridInput[IntRow, "Quantity"].ToString()) * decimal.Parse(_GridInput[IntRow, "TaxUnitPrice"].ToString()));
                // TaxMoney is the difference, e.g. 117 − 100 = 17, and 0 when no rate is given.
                if (_GridInput[IntRow, "WholeMoney"] != null && _GridInput[IntRow, "BillMoney"] != null)
                    _GridInput[IntRow, "TaxMoney"] = CommonFunction.MoneyDeci(decimal.Parse(_GridInput[IntRow, "WholeMoney"].ToString()) - decimal.Parse(_GridInput[IntRow, "BillMoney"].ToString()));
            }
            // Runs on both branches, so cleared amounts also clear the Cap amounts.
            GridChangeFor(_GridInput, IntRow);
        }

        private void GridChangeFor(ZENLEREX.Win.UserControl.GridInput _GridInput, int IntRow)
        {
            // AccRate must not be null here, because ToString on a null cell throws before
            // parsing.
            decimal DecTemp = decimal.Parse(_GridInput[IntRow, "AccRate"].ToString());
            // Each Cap amount is the matching amount times AccRate, e.g. 117 × 6.5 = 760.5; a zero
            // AccRate clears all three.
            if (DecTemp != 0)
            {
                if (_GridInput[IntRow, "WholeMoney"] != null)
                    _GridInput[IntRow, "CapWholeMoney"] = CommonFunction.MoneyDeci(decimal.Parse(_GridInput[IntRow, "WholeMoney"].ToString()) * DecTemp);
                else _GridInput[IntRow, "CapWholeMoney"] = null;
                if (_GridInput[IntRow, "BillMoney"] != null)
                    _GridInput[IntRow, "CapBillMoney"] = CommonFunction.MoneyDeci(decimal.Parse(_GridInput[IntRow, "BillMoney"].ToString()) * DecTemp);
                else _GridInput[IntRow, "CapBillMoney"] = null;
                // CapTaxMoney is taken from the two scaled values, not by scaling TaxMoney.
                if (_GridInput[IntRow, "CapWholeMoney"] != null && _GridInput[IntRow, "CapBillMoney"] != null)
                    _GridInput[IntRow, "CapTaxMoney"] = CommonFunction.MoneyDeci(decimal.Parse(_GridInput[IntRow, "CapWholeMoney"].ToString()) - decimal.Parse(_GridInput[IntRow, "CapBillMoney"].ToString()));
                else _GridInput[IntRow, "CapTaxMoney"] = null;
            }
            else
            {
                _GridInput[IntRow, "CapWholeMoney"] = null;
                _GridInput[IntRow, "CapBillMoney"] = null;
                _GridInput[IntRow, "CapTaxMoney"] = null;
            }
        }

        //根据查询条件，运行数据列表查询操作，ObjectCode得到数据集
        private void QueryOperation(string ObjectCode, DataTable QueryCondition)
        {
            AccessDataSet indataset = new AccessDataSet();
            // The request set comes from CreatInDataSet for the object code, and the condition
            // table travels alongside it.
            DataSet dsInfo = indataset.CreatInDataSet(ObjectCode);
            dsInfo.Tables.Add(QueryCondition);
            //读客户端
            DataSet outDataSet = new DataSet();
            if (ZENLEREX.Win.Common.StaticVariable.sZENLEREXWebService.Execute(dsInfo, out outDataSet))
            {
                // The result table is looked up by QueryReturnTableName, set to "ReturnTable" in
                // InitializeComponent.
                DataTable dtGrid = outDataSet.Tables[this.QueryReturnTableName];
                //赋数据源
                _GridInput.SelectColumnName = this.SelectColumnName;
                _GridInput.ShowSelectColumn = true;
                _GridInput.GridDataSource = dtGrid;
            }
            else
            {
                // On failure the first row's Message from the "Exception" table is shown and the
                // grid keeps its previous data.
                ZENLEREX.Win.Common.MessageWindow.Show(outDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), ZENLEREX.Win.Common.StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            // Detaches the condition table from the request set once the call has finished.
            dsInfo.Tables.Remove(QueryCondition);
        }

        private void Xs_InvoiceReferConsignDsc_ButtonClick(object sender, System.EventArgs e)
        {
            // The sender is cast to XPButton on each check, so only XPButton senders are expected;
            // the three name checks are independent.
            if (((ZENLEREX.Win.UserControl.XPButton)sender).Name == "QuerySumButton")
            {
                Control controlClient = FindControl("QueryConditionGroupBox");

                //数据有效性校验
                CommonProcess cP = new CommonProcess();
                if (!cP.DataValidity(controlClient))
                {
                    return;
                }
                //创建查询条件
                DataSet dsCondition = cP.CreateQueryCondition(controlClient);
                DataTable dtCondition = dsCondition.Tables["QueryCondition"];
                // In ADO.NET a DataTable can belong to only one DataSet, so the condition is
                // detached here before QueryOperation adds it to the request set.
                dsCondition.Tables.Remove(dtCondition);

                //根据查询条件，运行数据列表查询操作
                this.QueryOperation(ServerQueryOperationObjectCode, dtCondition);
                //查询时锁定行
                RowLock(true);
            }
            //全选
            if (((ZENLEREX.Win.UserControl.XPButton)sender).Name == "AllSelectButton2")
            {
                for (int i = _GridInput.Rows.Fixed; i < _GridInput.Rows.Count; i++)
                {
                    if (_GridInput.Rows[i]["ConsignCode"] != null
                        && _GridInput.Rows[i]["ConsignCode"].ToString().Trim() != "小计"
                        && _GridInput.Rows[i]["ConsignCode"].ToString().Trim() != "合计"
                    )
                    {
                        // Summary rows are never ticked here; RowSum runs after each row, so the
                        // subtotals and total are kept current.
                        _GridInput.Rows[i]["Select"] = true;
                        RowSum(_GridInput, i);
                    }
                }
            }
            //全不选
            if (((ZENLEREX.Win.UserControl.XPButton)sender).Name == "AllClearButton2")
            {
                for (int i = _GridInput.Rows.Fixed; i < _GridInput.Rows.Count; i++)
                {
                    if (_GridInput.Rows[i]["ConsignCode"] != null)
                    {
                        // Clears every coded row, summary rows included; RowSum on a summary row
                        // finds that row as both bounds and sets its sums to zero.
                        _GridInput.Rows[i]["Select"] = false;
                        RowSum(_GridInput, i);
                    }
                }
            }
        }

        private void Xs_InvoiceReferConsignDsc_Load(object sender, EventArgs e)
        {
            // The only place _GridInput is assigned.
            _GridInput = ((ZENLEREX.Win.UserControl.GridInput)FindControl(this.GridName));

        }

    }
}
