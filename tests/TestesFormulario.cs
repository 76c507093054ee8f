/*
 * UI tests of the distribution form FDU_ReparticaoCBL, opened on a new company as the example
 * program opens it. Most tests insert sales documents with their movements and, where needed,
 * TDU_Per_Dep rows. They then drive the form's private controls through reflection: tsbAtualizar
 * fills the grid DgData, the checkboxes pick rows, and ToolStripProcessar writes the centre lines
 * and marks movements distributed, or logs why not.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using _7LReparticaoCBL;

namespace Testes
{
    public class TestesFormulario
    {
        static DataGridView Grelha(FDU_ReparticaoCBL form) { return form.Campo<DataGridView>("DgData"); }

        static string Coluna(FDU_ReparticaoCBL form, string coluna)
        {
            // Joins one column's cell values across all grid rows with spaces, so "1 2 3" means
            // three rows in that order.
            return string.Join(" ", Grelha(form).Rows.Cast<DataGridViewRow>().Select(r => r.Cells[coluna].Value));
        }

        [Fact]
        public void Atualizar_ListaOsMovimentosPorRepartirDeTiposSujeitos_EntreAsDatas()
        {
            var bso = Empresa.Nova();
            // Document 4 is already distributed and 5 is an NC, so the first refresh lists only 1,
            // 2 and 3.
            Empresa.Documento("FA", 1, "2026-12-01", false, "211 D 123", "7211 C 100");
            Empresa.Documento("FA", 2, "2026-11-01", false, "211 D 123", "7211 C 100");
            Empresa.Documento("FA", 3, "2026-12-31", false, "211 D 123", "7211 C 100");
            Empresa.Documento("FA", 4, "2026-12-01", true, "211 D 123", "7211 C 100");
            Empresa.Documento("NC", 5, "2026-12-01", false, "211 C 123", "7211 D 100");
            using (var form = Empresa.Formulario(bso))
            {
                Assert.Equal("Centro Custo Principal", Grelha(form).Columns["CentroCustoPrincipal"].HeaderText);
                form.Clica("tsbAtualizar");
                Assert.Equal("1 2 3", Coluna(form, "NumDoc"));
                form.Campo<DateTimePicker>("DtInicial").Value = new DateTime(2026, 11, 15);
                form.Campo<DateTimePicker>("DtInicial").Checked = true;
                // With both pickers checked, from 15 November to 15 December, only document 1 (1
                // December) lies between them; 2 (1 November) and 3 (31 December) fall outside.
                form.Campo<DateTimePicker>("DtFinal").Value = new DateTime(2026, 12, 15);
                form.Campo<DateTimePicker>("DtFinal").Checked = true;
                form.Clica("tsbAtualizar");
                Assert.Equal("1", Coluna(form, "NumDoc"));
            }
        }

        [Fact]
        public void Selecionar_TodosOuUmDocumentoComTodasAsSuasLinhas()
        {
            var bso = Empresa.Nova();
            Empresa.Documento("FA", 1, "2026-12-01", false, "211 D 123", "7211 C 100");
            Empresa.Documento("FA", 2, "2026-12-01", false, "211 D 123", "7211 C 100");
            // Document 1 gets two TDU_Per_Dep rows and appears twice in the grid; document 2 has
            // none and appears once.
            Empresa.Reparticao(1, "'CC1', 50, 'CC2', 50, Null, 0");
            Empresa.Reparticao(1, "'CC3', 0, Null, 0, Null, 0");
            using (var form = Empresa.Formulario(bso))
            {
                form.Clica("tsbAtualizar");
                form.Campo<CheckBox>("ChkTodos").Checked = false;
                Assert.Equal("False False False", Coluna(form, "Repartir"));
                form.Campo<CheckBox>("ChkTodos").Checked = true;
                Assert.Equal("True True True", Coluna(form, "Repartir"));

                DataGridView grelha = Grelha(form);
                // Unticking the first row, of document 1, also unticks that document's other row
                // but leaves document 2 ticked.
                grelha.CurrentCell = grelha.Rows[0].Cells["Repartir"];
                grelha.BeginEdit(false);
                ((DataGridViewCheckBoxCell)grelha.CurrentCell).EditingCellFormattedValue = false;
                // o clique levanta CurrentCellDirtyStateChanged no .NET; o Mono 6.8 nunca o levanta
                typeof(DataGridView).GetMethod("OnCurrentCellDirtyStateChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grelha, new object[] { EventArgs.Empty });
                Assert.Equal("1 1 2", Coluna(form, "NumDoc"));
                Assert.Equal("False False True", Coluna(form, "Repartir"));
            }
        }

        [Fact]
        public void Processar_RepartePelosCentros_SeparaOFeeShare_EMarcaRepartido()
        {
            var bso = Empresa.Nova();
            Empresa.Documento("FA", 1, "2026-12-01", false, "211 D 123", "7211 C 100", "2433 C 23");
            // The fee share of 10 comes off revenue 7211 (100 becomes 90), and VAT 2433 of 23
            // splits by the same 10/100 into 20.70 on lot 1 and 2.30 on lot 2, beside the new 2781
            // line of 10. Accounts 211, 2433 and 2781 take their PlanoContas centres (CC1, CC1,
            // CC3), and the 90 of 7211 goes to CC2 40.50 and CC1 49.50.
            Empresa.Reparticao(1, "'CC1', 50, 'CC2', 40.5, '2781', 10");
            using (var form = Empresa.Formulario(bso))
            {
                form.Clica("tsbAtualizar");
                form.Clica("ToolStripProcessar");
                // The processed document drops out of the grid.
                Assert.Equal(0, Grelha(form).Rows.Count);
            }
            Assert.Equal(true, Empresa.Sql("Select CDU_Repartido From CabecMovCBL"));
            Assert.Equal("211 D 123.00 1, 7211 C 90.00 1, 2433 C 20.70 1, 2781 C 10.00 2, 2433 C 2.30 2",
                Empresa.Sql("Select string_agg(Conta || ' ' || Natureza || ' ' || Valor || ' ' || Lote, ', ' Order By Linha) From Movimentos"));
            // o arredondamento (50 + 40,5 contra 90) fica no centro principal
            Assert.Equal("CC1 211 123.00 1, CC1 7211 49.50 1, CC2 7211 40.50 1, CC1 2433 20.70 1, CC3 2781 10.00 2, CC1 2433 2.30 2",
                Empresa.Sql("Select string_agg(Centro || ' ' || ContaOrigem || ' ' || Valor || ' ' || Lote, ', ' Order By Linha) From MovimentosCentros"));
        }

        [Fact]
        public void Processar_SemConta21OuSemCentroDaConta_NaoAtualizaEEscreveNoLog()
        {
            var bso = Empresa.Nova();
            // Document 1 has no 21 account, and document 2's client account 212 has no centre in
            // PlanoContas, so neither can be distributed.
            Empresa.Documento("FA", 1, "2026-12-01", false, "7211 C 100", "2433 C 23");
            Empresa.Documento("FA", 2, "2026-12-01", false, "212 D 123", "7211 C 100", "2433 C 23");
            Empresa.Reparticao(2, "'CC1', 0, Null, 0, Null, 0");
            // Taken a second early so that a log whose timestamp is rounded down still counts as
            // new. Single then needs exactly one such log in the temp folder.
            DateTime inicio = DateTime.Now.AddSeconds(-1);
            using (var form = Empresa.Formulario(bso))
            {
                form.Clica("tsbAtualizar");
                try { form.Clica("ToolStripProcessar"); }
                catch (Win32Exception) { } // o log, já escrito, é aberto com Process.Start, que o Mono 6.8 recusa (Access denied)
                // Both failed documents stay listed, and nothing is written for either.
                Assert.Equal("1 2", Coluna(form, "NumDoc"));
            }
            Assert.Equal(0L, Empresa.Sql("Select count(*) From MovimentosCentros"));
            Assert.Equal(0L, Empresa.Sql("Select count(*) From CabecMovCBL Where CDU_Repartido"));
            string log = File.ReadAllText(new DirectoryInfo(Path.GetTempPath()).GetFiles("Log*.txt").Where(f => f.LastWriteTime >= inicio).Single().FullName);
            Assert.Contains("documento 21/1\r\n\tNão atualizado:\r\nNão existe conta 21xxx", log.Replace(Environment.NewLine, "\r\n"));
            Assert.Contains("documento 21/2\r\n\tNão atualizado:\r\nNão existe centro custo associado à conta 212", log.Replace(Environment.NewLine, "\r\n"));
        }

        [Fact]
        public void ObterReparticoes_PrincipalSemValor_SemCentroPrincipal_ValoresAZero()
        {
            var bso = Empresa.Nova();
            var ids = Enumerable.Range(1, 4).Select(n => new Guid(Empresa.Documento("FA", n, "2026-12-01", false, "211 D 123", "7211 C 100"))).ToList();
            Empresa.Reparticao(1, "'CC1', 0, Null, 0, Null, 0");
            Empresa.Reparticao(2, "'CC1', 0, 'CC2', 30, Null, 0");
            Empresa.Reparticao(3, "Null, 0, 'CC2', 30, Null, 0");
            Empresa.Reparticao(4, "'CC1', 0, 'CC2', 0, Null, 0");
            using (var form = Empresa.Formulario(bso))
            {
                form.Clica("tsbAtualizar");
                Func<int, string> reparticao = i => string.Join(", ", form.ObterReparticoes(ids[i], 90).Select(r => r.CentroCusto + " " + r.Valor + " " + r.TemPrincipal));
                // With 90 given for each movement: a lone main centre with no value takes the
                // whole 90 (printed without the decimals of the table's 30.00); next to a valued
                // centre it is left out. TemPrincipal is false when no main centre is set, and
                // with every value zero nothing is returned.
                Assert.Equal("CC1 90 True", reparticao(0));
                Assert.Equal("CC2 30.00 True", reparticao(1));
                Assert.Equal("CC2 30.00 False", reparticao(2));
                Assert.Equal("", reparticao(3));
            }
        }

        [Fact]
        public void Sair_FechaOFormulario()
        {
            // The mnuSair menu item must close the form, leaving it disposed.
            var form = Empresa.Formulario(Empresa.Nova());
            form.Clica("mnuSair");
            Assert.True(form.IsDisposed);
        }
    }
}
