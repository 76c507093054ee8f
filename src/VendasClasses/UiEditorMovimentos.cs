/*
 * Before an accounting entry is saved, an entry whose originating sales document type has
 * CDU_SujeitoReparticao set gets its CDU_Repartido field set to false.
 */
using Primavera.Extensibility.Accounting.Editors;
using Primavera.Extensibility.BusinessEntities.ExtensibilityService.EventArgs;
using Primavera.Extensibility.Sales.Editors;
using System;

namespace _7LReparticaoCBL
{
    public class UiEditorMovimentos : EditorMovimentos
    {
        public override void AntesDeGravar(ref bool Cancel, ExtensibilityEventArgs e)
        {
            try
            {
                // Only entries with module code "V" look up their origin in the sales documents.
                if (Documento.Modulo == "V")
                {
                    string tipodoc = BSO.Vendas.Documentos.DaValorAtributoID(Documento.IdDocOrigem, "TipoDoc");

                    if (BSO.Vendas.TabVendas.DaValorAtributo(tipodoc, "CDU_SujeitoReparticao"))
                    {
                        Documento.CamposUtil["CDU_Repartido"].Valor = false;

                    }
                }
            }

            catch (Exception)
            {


            }

            // Any exception above is swallowed, so base save handling always runs and Cancel is
            // never changed here.
            base.AntesDeGravar(ref Cancel, e);
        }
    }
}
