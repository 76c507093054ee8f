/*
 * Lists sales documents whose document type is subject to cost-centre distribution and whose
 * accounting entry is not yet marked as distributed, and rebuilds the cost-centre lines of the
 * accounting entries the user ticks. The DataTable dt holds the query result and is the shared
 * state. Refresh fills it, the tick handlers write to it, and the distribution builder reads from
 * it. Load only fetches an empty schema, so Atualizar must run before Processar has any rows to
 * work on. For each ticked entry, Processar checks the 21/24/72 account lines, can move a
 * fee-share amount off the 72 line, and adds centre lines. It saves only when no message was
 * logged, and every message ends up in a temporary log file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Primavera.Extensibility.CustomForm;

using CblBE100;
using StdBE100;
using StdPlatBS100;

namespace _7LReparticaoCBL
{
    /// <summary>
    /// A Primavera custom form. It uses the base-class business and platform objects BSO and PSO
    /// for queries, accounting documents and dialogs.
    /// </summary>
    public class FDU_ReparticaoCBL : CustomForm
    {

        #region Declarations
        /// <summary>
        /// Rows come from dataSource, one per distribution record. Each refresh replaces this
        /// table, which resets every Repartir tick to the query default of 1. ObterReparticoes
        /// reads the centres and values from here, not from the grid.
        /// </summary>
        DataTable dt;
        private IContainer components;
        private SplitContainer splitContainer1;
        private DataGridView DgData;
        internal ToolStrip toolstrip1;
        internal ToolStripButton mnuSair;
        private ToolStripButton ToolStripProcessar;
        private ToolStripButton tsbAtualizar;
        private DateTimePicker DtFinal;
        private Label label2;
        private DateTimePicker DtInicial;
        private Label labelDate;
        private CheckBox ChkTodos;
        internal Label label8;
        private Label label1;
        private Label label3;
        private PictureBox pictureBox1;

        /// <summary>
        /// The query has no ORDER BY and ends on its WHERE clause, so the refresh can append "and"
        /// date filters and then an ordering. The first OUTER APPLY picks the 72% movement with the
        /// largest value. Because cbl.Repartido = 0 is then required, documents with no accounting
        /// entry (cbl null) are excluded. The second OUTER APPLY can return several TDU_Per_Dep
        /// rows, giving one grid row per distribution. If the internal value is 0 and there is no
        /// internal account, the value becomes round(ValorRepartir × CDU_Per / 100, 2). For
        /// example, 1000 at 30 gives 300.00.
        /// </summary>
        private string dataSource = @"Select  Repartir =					convert(Bit, 1),
	                                   TipoDoc =					cd.TipoDoc,
	                                   Serie =						cd.Serie,
	                                   NumDoc =						cd.NumDoc,
	                                   Data =						convert(Date, cd.Data),
	                                   TotalDocumento =				cd.TotalDocumento,
	                                   Percentagem =				rep.CDU_Per,
	                                   CentroCustoPrincipal =		rep.CDU_Cen_Cus,
	                                   ValorCentroCustoPrincipal =	rep.CDU_Valor_Cen_Cus,
	                                   CentroCustoReparticao =		rep.CDU_Conta_Interna,
	                                   ValorCentroCustoReparticao = rep.CDU_Valor_Interna,
	                                   ContaFeeShare =				rep.CDU_Conta_Externa,
	                                   ValorFeeShare =				rep.CDU_Valor_Externa,
	                                   Diario =						cbl.Diario,
	                                   NumDiario =					cbl.NumDiario,
	                                   IdCabecMovCbl =				cd.IdCabecMovCbl,
	                                   IdCabecDoc =					cd.Id
                                From DocumentosVenda dv
                                Join CabecDoc cd On cd.TipoDoc = dv.Documento
                                Outer Apply (
		                                Select Top 1 ccbl.Diario,
					                                 ccbl.NumDiario,
					                                 isnull(ccbl.CDU_Repartido, 0) Repartido,
					                                 mcbl.Valor					   ValorRepartir
		                                From CabecMovCBL ccbl
		                                Join Movimentos mcbl On mcbl.IdCabec = ccbl.Id
		                                Where Conta Like '72%'
			                                And ccbl.Id = cd.IdCabecMovCbl
		                                Order By mcbl.Valor Desc
	                                ) cbl
                                Outer Apply (
		                                Select pd.CDU_Per,
			                                   pd.CDU_Cen_Cus,
			                                   CDU_Valor_Cen_Cus,   
			                                   pd.CDU_Conta_Interna,
			                                   iif(CDU_Valor_Interna = 0 And isnull(CDU_Conta_Interna, '') = '',round(isnull( cbl.ValorRepartir,0)*pd.CDU_Per/100,2), CDU_Valor_Interna) CDU_Valor_Interna,
			                                   pd.CDU_Conta_Externa,
			                                   pd.CDU_Valor_Externa
		                                From TDU_Per_Dep pd
		                                Where pd.CDU_Filial = cd.Filial
			                                And pd.CDU_Serie = cd.Serie
			                                And pd.CDU_TipoDoc = cd.TipoDoc
			                                And pd.CDU_NumDoc = cd.NumDoc
			                                And pd.CDU_Mod = 'V'
	                                ) rep
                                Where dv.CDU_SujeitoReparticao = 1
	                                And cbl.Repartido = 0";
        #endregion

        /// <summary>
        /// The grid itself stays editable (ReadOnly false) so the Repartir checkbox can change.
        /// Load then locks every other column.
        /// </summary>
        public FDU_ReparticaoCBL()
        {
            InitializeComponent();
            DgData.AllowUserToAddRows = false;
            DgData.AllowUserToDeleteRows = false;
            DgData.AllowUserToOrderColumns = false;
            DgData.RowHeadersVisible = true;
            DgData.ReadOnly = false;
            DgData.MultiSelect = false;
            DgData.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            DgData.AllowUserToResizeColumns = true;
            DgData.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
        }

        #region Form Methods
        private void FDU_Reparticao_Load(object sender, EventArgs e)
        {
            // "top 0" returns only the column schema, so the grid columns exist and can be
            // formatted before any data is read. Column names are the aliases in dataSource, so
            // renaming an alias breaks every Columns["..."] lookup below.
            string sql = "select top 0 * from (" + dataSource + ") t";
            dt = BSO.ConsultaDataTable(sql);
            DgData.DataSource = dt.DefaultView;

            // Only the Repartir tick can be edited. All figures are shown as the query computed
            // them.
            DgData.Columns.Cast<DataGridViewColumn>().Where(x => x.Name != "Repartir").ToList().ForEach(x => x.ReadOnly = true);

            DgData.Columns["TipoDoc"].HeaderText = "Tipo Doc.";
            DgData.Columns["Serie"].HeaderText = "Serie Doc.";
            DgData.Columns["NumDoc"].HeaderText = "Nº Doc.";
            DgData.Columns["NumDoc"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

            DgData.Columns["Data"].HeaderText = "Data Doc.";
            DgData.Columns["Data"].DefaultCellStyle.Format = "dd-MM-yyyy";

            DgData.Columns["TotalDocumento"].HeaderText = "Total Documento";
            DgData.Columns["TotalDocumento"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            DgData.Columns["TotalDocumento"].DefaultCellStyle.Format = "0.00";

            DgData.Columns["Percentagem"].HeaderText = "Percentagem";
            DgData.Columns["Percentagem"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            DgData.Columns["Percentagem"].DefaultCellStyle.Format = "0.00";
            // The percentage is already folded into the computed repartition value by the query,
            // so it stays hidden.
            DgData.Columns["Percentagem"].Visible = false;

            DgData.Columns["CentroCustoPrincipal"].HeaderText = "Centro Custo Principal";

            DgData.Columns["ValorCentroCustoPrincipal"].HeaderText = "Valor Centro Custo Principal";
            DgData.Columns["ValorCentroCustoPrincipal"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            DgData.Columns["ValorCentroCustoPrincipal"].DefaultCellStyle.Format = "0.00";

            DgData.Columns["CentroCustoReparticao"].HeaderText = "Centro Custo Repartição";

            DgData.Columns["ValorCentroCustoReparticao"].HeaderText = "Valor Centro Custo Reparticao";
            DgData.Columns["ValorCentroCustoReparticao"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            DgData.Columns["ValorCentroCustoReparticao"].DefaultCellStyle.Format = "0.00";


            DgData.Columns["ContaFeeShare"].HeaderText = "Conta Fee Share";

            DgData.Columns["ValorFeeShare"].HeaderText = "Valor Fee Share";
            DgData.Columns["ValorFeeShare"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            DgData.Columns["ValorFeeShare"].DefaultCellStyle.Format = "0.00";

            DgData.Columns["Diario"].HeaderText = "Diario";
            DgData.Columns["NumDiario"].HeaderText = "Nº. Diario";
            DgData.Columns["NumDiario"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;

            // These stay hidden but must remain in the grid. Processing groups by IdCabecMovCbl,
            // and the tick handler links rows through IdCabecDoc.
            DgData.Columns["IdCabecMovCbl"].Visible = false;
            DgData.Columns["IdCabecDoc"].Visible = false;
        }

        private void MnuSair_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Rebuilds the query and replaces dt. Processar also calls it with null arguments after a
        /// run, so the neither argument may be used here.
        /// </summary>
        private void TsbAtualizar_Click(object sender, EventArgs e)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(dataSource);

            // Both date pickers start unchecked, so by default no date bound applies. Each bound
            // is added only while its picker is checked.
            if (DtInicial.Checked)
            {
                // The date is written as a yyyy-MM-dd literal, so it compares the same way
                // whatever the UI culture is.
                sql.AppendLine(string.Format(" and cast(cd.Data as date)>= '{0:yyyy-MM-dd}'", DtInicial.Value));
            }

            if (DtFinal.Checked)
            {
                sql.AppendLine(string.Format(" and cast(cd.Data as date) <= '{0:yyyy-MM-dd}'", DtFinal.Value));
            }

            // Rows of the same document stay together. Within a document, rows with a fee-share
            // account sort before rows where it is null.
            sql.AppendLine(" Order By Serie Desc, TipoDoc, NumDoc,ContaFeeShare desc, CentroCustoPrincipal desc, CentroCustoReparticao");
            dt = BSO.ConsultaDataTable(sql.ToString());
            DgData.DataSource = dt.DefaultView;
        }

        private void ChkTodos_CheckedChanged(object sender, EventArgs e)
        {
            // Ticks or unticks every visible row, including all distribution rows of every
            // document. The checkbox starts checked, which matches the query's Repartir default of
            // 1.
            DgData.Rows.Cast<DataGridViewRow>().ToList().ForEach(x => x.Cells["Repartir"].Value = ChkTodos.Checked);
        }

        /// <summary>
        /// This fires while the checkbox cell is still being edited. EditedFormattedValue therefore
        /// gives the new state before it is committed.
        /// </summary>
        private void DgData_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            //Verifica se a célula em que está a ocorrer a alteração corresponde à coluna a marcar
            if (DgData.CurrentCell.ColumnIndex == DgData.Columns["Repartir"].Index)
            {
                // Every row of one sales document carries the same IdCabecDoc. Copying the new
                // tick to all of them in dt keeps a document's distribution rows selected
                // together.
                Guid _id = (Guid)DgData.CurrentRow.Cells["IdCabecDoc"].Value;
                bool _repartir = (bool)DgData.CurrentCell.EditedFormattedValue;
                foreach (DataRow item in dt.Rows)
                {
                    if (item.Field<System.Guid>("IdCabecDoc") == _id)
                        item.SetField<bool>("Repartir", _repartir);
                }
                // Repaints the sibling rows that were just changed in dt, so their checkboxes show
                // the new state.
                DgData.Refresh();
            }
        }

        /// <summary>
        /// Disabled until the end so a second click cannot start an overlapping run on the same
        /// documents.
        /// </summary>
        private void ToolStripProcessar_Click(object sender, EventArgs e)
        {
            ToolStripProcessar.Enabled = false;
            StringBuilder _log = new StringBuilder();
            try
            {
                // Takes the ticked rows and reduces them to distinct accounting entries. A
                // document with three distribution rows is therefore edited and saved once, not
                // three times.
                foreach (Guid _idCabecMovCbl in DgData.Rows.Cast<DataGridViewRow>().Where(x => Convert.ToBoolean(DgData["Repartir", x.Index].Value) == true).ToList().Select(x1 => x1.Cells["IdCabecMovCbl"].Value).Distinct())
                {
                    // Messages for one entry. Any message here blocks the save. _diario and
                    // _numDiario are declared outside the try so the catch can still name the
                    // entry in the log.
                    StringBuilder logDoc = new StringBuilder();
                    string _diario = "";
                    int _numDiario = 0;
                    try
                    {
                        string _contaFeeShare = "";
                        decimal _valorFeeShare = 0;
                        bool _contaExiste = false;
                        CblBELinhaDocGeral _linhaGeralIvaFeeShare;
                        CblBELinhaDocGeral _linhaGeralFeeShare;
                        CblBELinhaDocCentros _linhaCentro;

                        // Loads the entry for editing and clears all its cost-centre lines. They
                        // are rebuilt from scratch below, so a rerun does not stack duplicate
                        // lines.
                        CblBEDocumento docCbl = BSO.Contabilidade.Documentos.EditaID(_idCabecMovCbl.ToString());
                        docCbl.LinhasCentros.RemoveTodos();

                        _diario = docCbl.Diario;
                        _numDiario = docCbl.NumDiario;

                        // Refresh forces a repaint, because the loop runs on the UI thread and the
                        // label would otherwise not update until the run ends.
                        label1.Text = string.Format("Processar documento {0}/{1}", docCbl.Diario, docCbl.NumDiario);
                        Refresh();

                        // Finds the first row of this entry that has a fee-share account. A DBNull
                        // cell turns into an empty string, so rows without an account are skipped.
                        // If no row matches, the account stays empty, the value stays 0 and
                        // _contaExiste stays false.
                        DataGridViewRow reparticaoFeeShare = DgData.Rows.Cast<DataGridViewRow>().Where(x => object.Equals(x.Cells["IdCabecMovCbl"].Value, _idCabecMovCbl) && !String.IsNullOrEmpty(x.Cells["ContaFeeShare"].Value.ToString())).FirstOrDefault();
                        if (reparticaoFeeShare != null)
                        {
                            _contaFeeShare = Convert.ToString(reparticaoFeeShare.Cells["ContaFeeShare"].Value);
                            _valorFeeShare = Convert.ToDecimal(reparticaoFeeShare.Cells["ValorFeeShare"].Value);
                            _contaExiste = BSO.Contabilidade.PlanoContas.Existe(docCbl.Ano, _contaFeeShare);
                        }

                        // Groups the general lines by the first two characters of their account
                        // code. The checks below require exactly one 21 line and one 72 line, and
                        // at most one 24 line.
                        var CC21 = docCbl.LinhasGeral.Where(x => x.Conta.Substring(0, 2) == "21").ToList();
                        var CC24 = docCbl.LinhasGeral.Where(x => x.Conta.Substring(0, 2) == "24").ToList();
                        var CC72 = docCbl.LinhasGeral.Where(x => x.Conta.Substring(0, 2) == "72").ToList();
                        if (CC21.Count == 0)
                            logDoc.AppendLine("Não existe conta 21xxx");

                        if (CC21.Count > 1)
                            logDoc.AppendLine("Encontrada mais que uma conta 21xxx");

                        if (CC24.Count > 1)
                            logDoc.AppendLine("Encontrada mais que uma conta 24xxx");

                        if (CC72.Count == 0)
                            logDoc.AppendLine("Não existe conta 72xxx");

                        if (CC72.Count > 1)
                            logDoc.AppendLine("Encontrada mais que uma conta 72xxx");

                        // On a structure error, the entry is logged here and skipped unsaved. The
                        // continue also skips the shared logging block further down, which is why
                        // the log is written here.
                        if (logDoc.Length != 0)
                        {
                            _log.AppendLine(string.Format("documento {0}/{1}", _diario, _numDiario));
                            _log.AppendLine("\tNão atualizado:");
                            _log.Append(logDoc.ToString());
                            _log.AppendLine();
                            continue;
                        }

                        // The base passed in is the 72 value minus the fee share, for example 1000
                        // − 200 = 800. It must be computed here, before that line is reduced
                        // further down, or the fee share would be subtracted twice.
                        List<Reparticao> reparticao = ObterReparticoes(_idCabecMovCbl, CC72.FirstOrDefault().Valor - _valorFeeShare);

                        // CC72 is certain to have one line after the checks above. The fee-share
                        // move happens only when the account exists in the year's chart and the
                        // value is positive.
                        if (CC72.Count > 0 && _contaExiste && _valorFeeShare > 0)
                        {
                            //Colocar na repartição FEE SHARE
                            _linhaGeralFeeShare = new CblBELinhaDocGeral()
                            {
                                Conta = _contaFeeShare,
                                Iva = CC72.FirstOrDefault().Iva,
                                Descricao = CC72.FirstOrDefault().Descricao,
                                Moeda = "EUR",
                                Cambio = 1,
                                CambioOrigem = 1,
                                CambioMAlt = 1,
                                TipoLinha = "F",
                                Lote = docCbl.LinhasGeral.Max(x => x.Lote) + 1,
                                Valor = _valorFeeShare,
                                Natureza = CC72.FirstOrDefault().Natureza
                            };
                            // The new line gets a batch number one above the entry's highest, so
                            // its centre lines can be matched to it by Lote.
                            _linhaGeralFeeShare.ValorOrigem = _linhaGeralFeeShare.Valor;
                            _linhaGeralFeeShare.ValorAlt = _linhaGeralFeeShare.Valor;
                            docCbl.LinhasGeral.Insere(_linhaGeralFeeShare);

                            if (CC24.Count > 0)
                            {
                                // VAT on the fee share is proportional and uses the 72 value
                                // before it is reduced. For example, 200 × 230 / 1000 = 46.00,
                                // rounded to 2 places away from zero. The line shares the
                                // fee-share batch and points to it through ContaOrigem.
                                _linhaGeralIvaFeeShare = new CblBELinhaDocGeral()
                                {
                                    Conta = CC24.FirstOrDefault().Conta,
                                    ContaOrigem = _linhaGeralFeeShare.Conta,
                                    Descricao = CC72.FirstOrDefault().Descricao,
                                    Moeda = "EUR",
                                    Cambio = 1,
                                    CambioOrigem = 1,
                                    CambioMAlt = 1,
                                    TipoLinha = "F",
                                    Lote = _linhaGeralFeeShare.Lote,
                                    Valor = Math.Round(_valorFeeShare * CC24.First().Valor / CC72.First().Valor, 2, MidpointRounding.AwayFromZero),
                                    Natureza = CC24.FirstOrDefault().Natureza
                                };
                                _linhaGeralIvaFeeShare.ValorAlt = _linhaGeralIvaFeeShare.Valor;
                                _linhaGeralIvaFeeShare.ValorOrigem = _linhaGeralIvaFeeShare.Valor;

                                docCbl.LinhasGeral.Insere(_linhaGeralIvaFeeShare);
                                // Moves that VAT off the original 24 line, for example 230 − 46 =
                                // 184, and keeps ValorAlt and ValorOrigem equal to the new value.
                                CC24.First().Valor = CC24.First().Valor - _linhaGeralIvaFeeShare.Valor;
                                CC24.First().ValorAlt = CC24.First().Valor;
                                CC24.First().ValorOrigem = CC24.First().Valor;
                            }


                            // The 72 line keeps only the amount that is distributed, for example
                            // 1000 − 200 = 800. This matches the base already given to
                            // ObterReparticoes.
                            CC72.FirstOrDefault().Valor = CC72.FirstOrDefault().Valor - _valorFeeShare;
                            CC72.FirstOrDefault().ValorAlt = CC72.FirstOrDefault().Valor;
                            CC72.FirstOrDefault().ValorOrigem = CC72.FirstOrDefault().Valor;
                        }
                        else
                        {
                            // These messages make logDoc non-empty, so the entry is later logged
                            // and not saved. When there is no fee-share row at all, neither
                            // condition holds and processing continues.
                            if (_contaExiste && _valorFeeShare == 0)
                                logDoc.AppendLine("Conta Fee Share " + _contaFeeShare + " sem valor");

                            if (!_contaExiste && _valorFeeShare > 0)
                                logDoc.AppendLine("Valor Fee Share igual a zero");
                        }

                        //Inserir as linhas de repartição com os centros de custos necessários
                        foreach (CblBELinhaDocGeral _linhaGeral in docCbl.LinhasGeral)
                        {
                            // This loop also visits the lines inserted above, so a new 24 VAT line
                            // gets its own centre line too. Each 21/24/27 line maps to one centre,
                            // read from its account's "ContaRep" attribute, for the line's full
                            // value and batch.
                            if (_linhaGeral.Conta.Substring(0, 2) == "21" || _linhaGeral.Conta.Substring(0, 2) == "24" || _linhaGeral.Conta.Substring(0, 2) == "27")
                            {
                                // An account without a ContaRep centre logs a message, so the
                                // whole entry is left unsaved.
                                string centroCC = BSO.Contabilidade.PlanoContas.DaValorAtributo(docCbl.Ano, _linhaGeral.Conta, "ContaRep");
                                if (string.IsNullOrEmpty(centroCC))
                                    logDoc.AppendLine("Não existe centro custo associado à conta " + _linhaGeral.Conta);
                                else
                                {
                                    _linhaCentro = new CblBELinhaDocCentros()
                                    {
                                        Centro = centroCC,
                                        ContaOrigem = _linhaGeral.Conta,
                                        Descricao = BSO.Contabilidade.CentrosCusto.DaValorAtributo(docCbl.Ano, centroCC, "Descricao"),
                                        Natureza = _linhaGeral.Natureza,
                                        TipoLinha = "O",
                                        Valor = _linhaGeral.Valor,
                                        ValorAlt = _linhaGeral.Valor,
                                        ValorOrigem = _linhaGeral.Valor,
                                        Cambio = 1,
                                        CambioMAlt = 1,
                                        CambioOrigem = 1,
                                        Lote = _linhaGeral.Lote
                                    };
                                    docCbl.LinhasCentros.Insere(_linhaCentro);
                                }
                            }
                            // The 72 line is split into one centre line per distribution, each
                            // carrying the line's account and batch.
                            if (_linhaGeral.Conta.Substring(0, 2) == "72")
                            {
                                foreach (Reparticao item in reparticao)
                                {
                                    _linhaCentro = new CblBELinhaDocCentros()
                                    {
                                        Centro = item.CentroCusto,
                                        ContaOrigem = _linhaGeral.Conta,
                                        Descricao = BSO.Contabilidade.CentrosCusto.DaValorAtributo(docCbl.Ano, item.CentroCusto, "Descricao"),
                                        Natureza = _linhaGeral.Natureza,
                                        TipoLinha = "O",
                                        Valor = item.Valor,
                                        ValorAlt = item.Valor,
                                        ValorOrigem = item.Valor,
                                        Cambio = 1,
                                        CambioMAlt = 1,
                                        CambioOrigem = 1,
                                        Lote = _linhaGeral.Lote
                                    };
                                    docCbl.LinhasCentros.Insere(_linhaCentro);
                                }

                                // Picks the centre line of the first distribution marked
                                // TemPrincipal to absorb any difference. If no distribution is
                                // marked, the lookup throws, and the per-entry catch logs the
                                // message and leaves the entry unsaved.
                                _linhaCentro = docCbl.LinhasCentros.Where(x => x.Centro == reparticao.Where(x1 => x1.TemPrincipal).FirstOrDefault().CentroCusto && x.ContaOrigem == _linhaGeral.Conta && x.Lote == _linhaGeral.Lote).FirstOrDefault();

                                //Valida se o valor inserido nas linhas de centros são iguais ao valor do documento, caso contrário acerta a linha principal
                                decimal valor = docCbl.LinhasCentros.Where(x => x.ContaOrigem == _linhaGeral.Conta && x.Lote == _linhaGeral.Lote).Sum(x => x.Valor);
                                if (valor - _linhaGeral.Valor != 0)
                                {
                                    _linhaCentro.Valor = _linhaCentro.Valor - (valor - _linhaGeral.Valor);
                                    _linhaCentro.ValorAlt = _linhaCentro.Valor;
                                    _linhaCentro.ValorOrigem = _linhaCentro.Valor;
                                }
                            }
                        }

                        //Marca o documento como repartido
                        docCbl.CamposUtil["CDU_Repartido"].Valor = true;

                        // The CDU_Repartido flag set just above is saved only together with the
                        // rest. Once saved, the query's Repartido = 0 filter drops the entry from
                        // later refreshes.
                        if (logDoc.Length == 0)
                            BSO.Contabilidade.Documentos.Actualiza(docCbl);
                    }
                    catch (Exception ex)
                    {
                        // A failure on one entry is logged, and the loop moves on to the next one.
                        logDoc.AppendLine(ex.Message);
                    }

                    // Adds this entry's messages, from validation or from an exception, to the run
                    // log.
                    if (logDoc.Length != 0)
                    {
                        _log.AppendLine(string.Format("documento {0}/{1}", _diario, _numDiario));
                        _log.AppendLine("\tNão atualizado:");
                        _log.Append(logDoc.ToString());
                        _log.AppendLine();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception outside the per-entry try ends the whole loop. Entries already
                // saved stay saved.
                _log.Append(ex.Message);
            }


            label1.Text = "";
            // Reloads the grid, so entries saved in this run no longer appear and the ticks return
            // to the default.
            TsbAtualizar_Click(null,null);
            PSO.Dialogos.MostraAviso("Processo Terminado", StdBSTipos.IconId.PRI_Informativo, "");

            ToolStripProcessar.Enabled = true;
            if (_log.Length != 0)
                WriteLog(_log);
        }
        #endregion
        #region Funcoes Auxiliares
        /// <summary>
        /// Builds the 72 distribution for one accounting entry from dt. Each matching row can add a
        /// principal entry, a repartition entry, or both. Entries whose value is not above 0 are
        /// dropped. Valor is the amount left after the fee share. It is only used when a principal
        /// centre has no value of its own and the row has no repartition centre.
        /// </summary>
        internal List<Reparticao> ObterReparticoes(Guid IdCabecMovCbl, decimal Valor)
        {
            List<Reparticao> lstReparticao = new List<Reparticao>();
            string centroPrincipal;
            string centroReparticao;
            bool hasPrincipal;
            decimal valor;
            decimal valorTeste;
            object value;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var row = dt.Rows[i];
                // Reset for each row, so TemPrincipal reflects only the row it came from.
                hasPrincipal = false;
                // object.Equals compares the boxed Guid by value, so rows of the same entry match
                // even though they are separate objects.
                if (object.Equals(row["IdCabecMovCbl"], IdCabecMovCbl))
                {
                    // "as string" turns DBNull into null, so a missing centre counts as empty in
                    // the checks below.
                    centroPrincipal = row["CentroCustoPrincipal"] as string;
                    centroReparticao = row["CentroCustoReparticao"] as string;

                    if (!string.IsNullOrEmpty(centroPrincipal))
                    {
                        hasPrincipal = !string.IsNullOrEmpty(centroPrincipal);
                        value = row["ValorCentroCustoPrincipal"];
                        valorTeste = value == DBNull.Value ? decimal.Zero : Convert.ToDecimal(value);
                        // Example: principal A with value 0 and no repartition centre, with Valor
                        // 800, gives A 800. Principal A at 500 with repartition B gives A 500.
                        valor = valorTeste == decimal.Zero && !string.IsNullOrEmpty(centroPrincipal) && string.IsNullOrEmpty(centroReparticao) ? Valor : valorTeste;

                        if (valor > 0 && !string.IsNullOrEmpty(centroPrincipal))
                        {
                            lstReparticao.Add(new Reparticao()
                            {
                                TemPrincipal = hasPrincipal,
                                CentroCusto = centroPrincipal,
                                Valor = valor
                            });
                        }
                    }

                    // This value may be the one the query computed from the percentage when no
                    // internal account or value was stored.
                    value = row["ValorCentroCustoReparticao"];
                    valor = value == DBNull.Value ? decimal.Zero : Convert.ToDecimal(value);
                    if (valor > 0 && !string.IsNullOrEmpty(centroReparticao))
                    {
                        // The repartition entry inherits the row's TemPrincipal. If the principal
                        // value was not positive and was dropped, this entry can end up absorbing
                        // the rounding difference during processing.
                        lstReparticao.Add(new Reparticao()
                        {
                            TemPrincipal = hasPrincipal,
                            CentroCusto = centroReparticao,
                            Valor = valor
                        });
                    }
                }
            }
            return lstReparticao;
        }
        #endregion
        #region Utilitarios
        /// <summary>
        /// Returns true only when there was nothing to write. Otherwise it writes a temporary log
        /// file with a company header and opens it through Process.Start.
        /// </summary>
        internal bool WriteLog(StringBuilder logMsg)
        {
            if (logMsg.Length != 0)
            {
                // The file name has one-second resolution. Two logs in the same second share the
                // path, and StreamWriter overwrites the earlier one.
                string ficheiroLog = Path.Combine(Path.GetTempPath(), string.Format("Log{0:yyyyMMddHHmmss}.txt", DateTime.Now));

                using (StreamWriter sw = new StreamWriter(ficheiroLog))
                {
                    sw.WriteLine("Empresa: " + BSO.Contexto.CodEmp + " - " + BSO.Contexto.IDNome);
                    sw.WriteLine(string.Format("Data: {0:dd-MM-yyyy HH:mm:ss}", DateTime.Now));
                    sw.WriteLine("");
                    sw.WriteLine("".PadRight(80, '-'));
                    sw.WriteLine("");
                    sw.WriteLine(logMsg.ToString());
                }

                // The file is opened only if it exists after the writer has been closed by the
                // using block.
                if (File.Exists(ficheiroLog))
                    Process.Start(ficheiroLog);
            }
            return logMsg.Length == 0;
        }
        #endregion
        #region Windows Form Designer generated code
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FDU_ReparticaoCBL));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.label3 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.ChkTodos = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.DtFinal = new System.Windows.Forms.DateTimePicker();
            this.label2 = new System.Windows.Forms.Label();
            this.DtInicial = new System.Windows.Forms.DateTimePicker();
            this.labelDate = new System.Windows.Forms.Label();
            this.toolstrip1 = new System.Windows.Forms.ToolStrip();
            this.tsbAtualizar = new System.Windows.Forms.ToolStripButton();
            this.ToolStripProcessar = new System.Windows.Forms.ToolStripButton();
            this.mnuSair = new System.Windows.Forms.ToolStripButton();
            this.DgData = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.toolstrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DgData)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.label3);
            this.splitContainer1.Panel1.Controls.Add(this.pictureBox1);
            this.splitContainer1.Panel1.Controls.Add(this.label1);
            this.splitContainer1.Panel1.Controls.Add(this.ChkTodos);
            this.splitContainer1.Panel1.Controls.Add(this.label8);
            this.splitContainer1.Panel1.Controls.Add(this.DtFinal);
            this.splitContainer1.Panel1.Controls.Add(this.label2);
            this.splitContainer1.Panel1.Controls.Add(this.DtInicial);
            this.splitContainer1.Panel1.Controls.Add(this.labelDate);
            this.splitContainer1.Panel1.Controls.Add(this.toolstrip1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.DgData);
            this.splitContainer1.Size = new System.Drawing.Size(1112, 389);
            this.splitContainer1.SplitterDistance = 56;
            this.splitContainer1.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(1016, 11);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(38, 13);
            this.label3.TabIndex = 149;
            this.label3.Text = "V 1.04";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pictureBox1.Location = new System.Drawing.Point(1057, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(52, 26);
            this.pictureBox1.TabIndex = 148;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(443, 37);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 13);
            this.label1.TabIndex = 147;
            // 
            // ChkTodos
            // 
            this.ChkTodos.AutoSize = true;
            this.ChkTodos.Checked = true;
            this.ChkTodos.CheckState = System.Windows.Forms.CheckState.Checked;
            this.ChkTodos.Location = new System.Drawing.Point(403, 38);
            this.ChkTodos.Name = "ChkTodos";
            this.ChkTodos.Size = new System.Drawing.Size(15, 14);
            this.ChkTodos.TabIndex = 146;
            this.ChkTodos.UseVisualStyleBackColor = true;
            this.ChkTodos.CheckedChanged += new System.EventHandler(this.ChkTodos_CheckedChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(314, 38);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(83, 13);
            this.label8.TabIndex = 145;
            this.label8.Text = "Selecione todos";
            // 
            // DtFinal
            // 
            this.DtFinal.Checked = false;
            this.DtFinal.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.DtFinal.Location = new System.Drawing.Point(193, 34);
            this.DtFinal.Name = "DtFinal";
            this.DtFinal.ShowCheckBox = true;
            this.DtFinal.Size = new System.Drawing.Size(96, 20);
            this.DtFinal.TabIndex = 143;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(174, 38);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(13, 13);
            this.label2.TabIndex = 141;
            this.label2.Text = "a";
            // 
            // DtInicial
            // 
            this.DtInicial.Checked = false;
            this.DtInicial.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.DtInicial.Location = new System.Drawing.Point(71, 34);
            this.DtInicial.Name = "DtInicial";
            this.DtInicial.ShowCheckBox = true;
            this.DtInicial.Size = new System.Drawing.Size(96, 20);
            this.DtInicial.TabIndex = 144;
            // 
            // labelDate
            // 
            this.labelDate.AutoSize = true;
            this.labelDate.Location = new System.Drawing.Point(5, 38);
            this.labelDate.Name = "labelDate";
            this.labelDate.Size = new System.Drawing.Size(33, 13);
            this.labelDate.TabIndex = 142;
            this.labelDate.Text = "Data:";
            // 
            // toolstrip1
            // 
            this.toolstrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbAtualizar,
            this.ToolStripProcessar,
            this.mnuSair});
            this.toolstrip1.Location = new System.Drawing.Point(0, 0);
            this.toolstrip1.Name = "toolstrip1";
            this.toolstrip1.Size = new System.Drawing.Size(1112, 25);
            this.toolstrip1.TabIndex = 140;
            // 
            // tsbAtualizar
            // 
            this.tsbAtualizar.Image = ((System.Drawing.Image)(resources.GetObject("tsbAtualizar.Image")));
            this.tsbAtualizar.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAtualizar.Name = "tsbAtualizar";
            this.tsbAtualizar.Size = new System.Drawing.Size(73, 22);
            this.tsbAtualizar.Text = "Atualizar";
            this.tsbAtualizar.Click += new System.EventHandler(this.TsbAtualizar_Click);
            // 
            // ToolStripProcessar
            // 
            this.ToolStripProcessar.Image = ((System.Drawing.Image)(resources.GetObject("ToolStripProcessar.Image")));
            this.ToolStripProcessar.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ToolStripProcessar.Name = "ToolStripProcessar";
            this.ToolStripProcessar.Size = new System.Drawing.Size(77, 22);
            this.ToolStripProcessar.Text = "Processar";
            this.ToolStripProcessar.Click += new System.EventHandler(this.ToolStripProcessar_Click);
            // 
            // mnuSair
            // 
            this.mnuSair.Image = ((System.Drawing.Image)(resources.GetObject("mnuSair.Image")));
            this.mnuSair.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.mnuSair.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.mnuSair.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.mnuSair.Name = "mnuSair";
            this.mnuSair.Size = new System.Drawing.Size(48, 22);
            this.mnuSair.Text = "Sair";
            this.mnuSair.Click += new System.EventHandler(this.MnuSair_Click);
            // 
            // DgData
            // 
            this.DgData.BackgroundColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.DgData.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.DgData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.DgData.DefaultCellStyle = dataGridViewCellStyle2;
            this.DgData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DgData.Location = new System.Drawing.Point(0, 0);
            this.DgData.MultiSelect = false;
            this.DgData.Name = "DgData";
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.DgData.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.DgData.Size = new System.Drawing.Size(1112, 329);
            this.DgData.TabIndex = 0;
            this.DgData.CurrentCellDirtyStateChanged += new System.EventHandler(this.DgData_CurrentCellDirtyStateChanged);
            // 
            // FDU_ReparticaoCBL
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "FDU_ReparticaoCBL";
            this.Size = new System.Drawing.Size(1112, 389);
            this.Text = "Repartição Contabilidade";
            this.Load += new System.EventHandler(this.FDU_Reparticao_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.toolstrip1.ResumeLayout(false);
            this.toolstrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DgData)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

    }
}
