using ErpBS100;
using StdBE100;
using System.Windows.Forms;
using Primavera.Extensibility.Internal.Editors;
using Primavera.Extensibility.BusinessEntities;
using Primavera.Extensibility.BusinessEntities.ExtensibilityService.EventArgs;

namespace ComprasToCBL
{
    /// <summary>
    /// Classe que intervém na integração dos documentos na Contabilidade (CBL).
    /// Nos documentos de venda cujo tipo de documento está sujeito a repartição, marca o movimento como não repartido.
    /// </summary> 
    public class UtilLigacaoCBL : Primavera.Extensibility.Internal.Editors.UtilLigacaoCBL
    {
        #region Construtor

        /// <summary>
        /// Construtor por defeito da classe utilLigacaoCBL.
        /// </summary>
        public UtilLigacaoCBL() : base()
        {}
        
        #endregion

        #region Overrides
        ///<summary>
        /// Acontece imediatamente antes, de o acto actual do utilizador ser passado
        /// para a CBL e consequentemente é gerado o movimento contabilístico.
        ///</summary>
        ///<param name="Cancel">Parametro para cancelar o evento</param>
        ///<param name="e">Parametro para passar a informação comum que é transmitida ao executar o evento</param>
        public override void AntesDeIntegrarCBL(ref bool Cancel, ExtensibilityEventArgs e)
         {
            // Any error is swallowed so the base event below always runs and integration is never
            // blocked by this check.
            try
            {
                //Documentos de Venda
                if (base.DocumentoCBL.Modulo == "V")
                {
                    // Reads the type code of the originating sales document by its Id.
                    dynamic tipoDoc = base.BSO.Vendas.Documentos.DaValorAtributoID(base.DocumentoCBL.IdDocOrigem, "TipoDoc");
                    // With dynamic, a null attribute compares unequal to true, so a missing value
                    // leaves the movement untouched.
                    if (base.BSO.Vendas.TabVendas.DaValorAtributo(tipoDoc, "CDU_SujeitoReparticao") == true)
                    {
                        // Set before the accounting movement is generated. A missing
                        // "CDU_Repartido" key throws and is swallowed by the catch.
                        base.DocumentoCBL.CamposUtil["CDU_Repartido"].Valor = false;
                    }
                }
            }
            catch
            {
                //nao fazemos nada 
            }

            //chamamos o evento base para que ele possa continuar o processamento
            base.AntesDeIntegrarCBL(ref Cancel, e);
        
          }
    #endregion
         
    }
}
