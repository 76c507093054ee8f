// Example program that does the ERP's part, since the Primavera ERP can't be had here: on the stand-in
// (stubs/), it opens the company, raises the plug-in's events as the ERP does and opens its form.
using System;
using System.Windows.Forms;
using ErpBS100;
using StdPlatBS100;
using CblBE100;
using VndBE100;
using Primavera.Extensibility.BusinessEntities.ExtensibilityService.EventArgs;
using _7LReparticaoCBL;

namespace Exemplo
{
    public static class Programa
    {
        /// <summary>Sem argumentos abre o formulário; "integrar Id" ou "gravar Id" corre os eventos do movimento Id.</summary>
        public static int Main(string[] args)
        {
            var bso = new ErpBS();
            var pso = new StdPlatBS();
            if (!AbreEmpresa(bso, pso))
                return 1;
            if (args.Length == 2 && args[0] == "integrar")
                Integra(bso, args[1]);
            else if (args.Length == 2 && args[0] == "gravar")
                Grava(bso, args[1]);
            else
            {
                // como os diálogos do ERP, os erros do formulário vão para a consola
                Application.ThreadException += (s, e) => Console.WriteLine(e.Exception.Message);
                Application.Run(new FDU_ReparticaoCBL { BSO = bso, PSO = pso });
            }
            return 0;
        }

        /// <summary>Abertura da empresa: o ERP não a abre quando a extensão a cancela.</summary>
        public static bool AbreEmpresa(ErpBS bso, StdPlatBS pso)
        {
            bool cancel = false;
            new BsPlataforma { BSO = bso, PSO = pso }.AntesDeAbrirEmpresa(ref cancel, new ExtensibilityEventArgs());
            if (cancel)
                Console.WriteLine("Abertura da empresa cancelada.");
            return !cancel;
        }

        /// <summary>Integração na contabilidade do documento de venda do movimento idCabecMovCbl.</summary>
        public static void Integra(ErpBS bso, string idCabecMovCbl)
        {
            bool cancel = false;
            CblBEDocumento doc = bso.Contabilidade.Documentos.EditaID(idCabecMovCbl);
            new ComprasToCBL.UtilLigacaoCBL { BSO = bso, DocumentoCBL = doc }.AntesDeIntegrarCBL(ref cancel, new ExtensibilityEventArgs());
            if (cancel)
                return;
            bso.Contabilidade.Documentos.Actualiza(doc);
            bso.DSO.ExecuteSQL("update CabecDoc set IdCabecMovCbl = '" + doc.ID + "' where Id = '" + doc.IdDocOrigem + "'");
            var documentoVenda = new VndBEDocumentoVenda { Tipodoc = bso.Vendas.Documentos.DaValorAtributoID(doc.IdDocOrigem, "TipoDoc") };
            new UiEditorVendas { BSO = bso, DocumentoVenda = documentoVenda, DocumentoCBL = doc }.DepoisDeIntegrar(new ExtensibilityEventArgs());
        }

        /// <summary>Gravação do movimento idCabecMovCbl no editor de movimentos da contabilidade.</summary>
        public static void Grava(ErpBS bso, string idCabecMovCbl)
        {
            bool cancel = false;
            CblBEDocumento doc = bso.Contabilidade.Documentos.EditaID(idCabecMovCbl);
            new UiEditorMovimentos { BSO = bso, Documento = doc }.AntesDeGravar(ref cancel, new ExtensibilityEventArgs());
            if (!cancel)
                bso.Contabilidade.Documentos.Actualiza(doc);
        }
    }
}
