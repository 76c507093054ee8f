/*
 * Tests of the plug-in's event handlers on a new PostgreSQL company per test, raised mostly
 * through the example program's AbreEmpresa, Integra and Grava. Opening the company must first add
 * the user fields before it succeeds. Integrating or saving a sales movement sets CDU_Repartido to
 * false for the document type subject to distribution and leaves it true for the other.
 */
using ComprasToCBL;
using Exemplo;
using Primavera.Extensibility.BusinessEntities.ExtensibilityService.EventArgs;
using StdPlatBS100;
using Xunit;

namespace Testes
{
    public class TestesExtensao
    {
        [Fact]
        public void AbrirEmpresa_CancelaQuandoAcrescentaOsCampos_DepoisAbre()
        {
            // Built with abrir false, so the company was never opened. The first opening cancels
            // after adding the two user fields as NOT NULL columns; the second finds them and
            // opens, leaving two rows in StdCamposVar.
            var bso = Empresa.Nova(abrir: false);
            Assert.False(Programa.AbreEmpresa(bso, new StdPlatBS()));
            Assert.Equal(2L, Empresa.Sql("Select count(*) From information_schema.columns Where column_name In ('cdu_repartido', 'cdu_sujeitoreparticao') And is_nullable = 'NO'"));
            Assert.True(Programa.AbreEmpresa(bso, new StdPlatBS()));
            Assert.Equal(2L, Empresa.Sql("Select count(*) From StdCamposVar"));
        }

        [Fact]
        public void AbrirEmpresa_SoFaltaUmCampo_Cancela()
        {
            var bso = Empresa.Nova();
            // Dropping only one of the two fields is enough for the opening to cancel again.
            Empresa.Sql("Alter Table CabecMovCBL Drop Column CDU_Repartido");
            Assert.False(Programa.AbreEmpresa(bso, new StdPlatBS()));
        }

        [Fact]
        public void Integrar_TipoSujeito_MarcaNaoRepartido()
        {
            var bso = Empresa.Nova();
            // Both movements start with CDU_Repartido true. Empresa.Nova inserts FA with true as
            // its third DocumentosVenda value and NC with false.
            string sujeito = Empresa.Documento("FA", 1, "2026-12-01", true, "211 D 123");
            string naoSujeito = Empresa.Documento("NC", 2, "2026-12-01", true, "211 C 123");

            var util = new UtilLigacaoCBL { BSO = bso, DocumentoCBL = bso.Contabilidade.Documentos.EditaID(sujeito) };
            bool cancel = false;
            util.AntesDeIntegrarCBL(ref cancel, new ExtensibilityEventArgs());
            Assert.Equal(false, util.DocumentoCBL.CamposUtil["CDU_Repartido"].Valor);

            // Empresa.Documento already links each sales document to its movement. Clearing the
            // links lets the final count show that Integra writes them back for both.
            Empresa.Sql("Update CabecDoc Set IdCabecMovCbl = Null");
            Programa.Integra(bso, sujeito);
            Programa.Integra(bso, naoSujeito);
            Assert.Equal(false, Empresa.Sql("Select CDU_Repartido From CabecMovCBL Where Id = '" + sujeito + "'"));
            Assert.Equal(true, Empresa.Sql("Select CDU_Repartido From CabecMovCBL Where Id = '" + naoSujeito + "'"));
            Assert.Equal(0L, Empresa.Sql("Select count(*) From CabecDoc Where IdCabecMovCbl Is Null"));
        }

        [Fact]
        public void DepoisDeIntegrar_TipoSujeito_MarcaNaoRepartidoNaBaseDeDados()
        {
            var bso = Empresa.Nova();
            string id = Empresa.Documento("FA", 1, "2026-12-01", true, "211 D 123");
            var editor = new _7LReparticaoCBL.UiEditorVendas
            {
                BSO = bso,
                DocumentoVenda = new VndBE100.VndBEDocumentoVenda { Tipodoc = "FA" },
                DocumentoCBL = bso.Contabilidade.Documentos.EditaID(id)
            };
            // Nothing saves the document after the handler, so the false read from the only
            // movement must be written by the handler itself.
            editor.DepoisDeIntegrar(new ExtensibilityEventArgs());
            Assert.Equal(false, Empresa.Sql("Select CDU_Repartido From CabecMovCBL"));
        }

        [Fact]
        public void Gravar_MovimentoDeVendaDeTipoSujeito_MarcaNaoRepartido()
        {
            var bso = Empresa.Nova();
            string sujeito = Empresa.Documento("FA", 1, "2026-12-01", true, "211 D 123");
            string naoSujeito = Empresa.Documento("NC", 2, "2026-12-01", true, "211 C 123");
            Programa.Grava(bso, sujeito);
            Programa.Grava(bso, naoSujeito);
            Assert.Equal(false, Empresa.Sql("Select CDU_Repartido From CabecMovCBL Where Id = '" + sujeito + "'"));
            Assert.Equal(true, Empresa.Sql("Select CDU_Repartido From CabecMovCBL Where Id = '" + naoSujeito + "'"));
        }
    }
}
