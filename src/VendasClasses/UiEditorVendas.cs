/*
 * After a sales document is integrated, a document type with CDU_SujeitoReparticao set has
 * CDU_Repartido written as false on the generated accounting document, by its ID.
 */
using Primavera.Extensibility.BusinessEntities.ExtensibilityService.EventArgs;
using Primavera.Extensibility.Sales.Editors;
using System;

namespace _7LReparticaoCBL
{
    public class UiEditorVendas : EditorVendas
    {
        public override void DepoisDeIntegrar(ExtensibilityEventArgs e)
        {
            try
            {
                if (BSO.Vendas.TabVendas.DaValorAtributo(DocumentoVenda.Tipodoc, "CDU_SujeitoReparticao"))
                {
                    BSO.Contabilidade.Documentos.ActualizaValorAtributoID(DocumentoCBL.ID, "CDU_Repartido", false);
 
                }

            }
            catch (Exception)
            {


            }
            // Any exception above is swallowed, so base integration handling still runs.
            base.DepoisDeIntegrar(e);

        }
    }
}
