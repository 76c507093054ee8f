/*
 * Adds two bit user fields, CDU_Repartido on CabecMovCBL and CDU_SujeitoReparticao on
 * DocumentosVenda, and registers each in StdCamposVar before a company opens. AntesDeAbrirEmpresa
 * calls CriaCDU once per field. CriaCDU reports whether the column was missing, alters the table
 * and metadata, and ignores SQL errors. If any column was new, the user is warned and the opening
 * is cancelled.
 */
namespace _7LReparticaoCBL
{
    using System;
    using ErpBS100;
    using StdBE100;
    using StdPlatBS100; //type of icon etc
    using System.Windows.Forms;
    using Primavera.Extensibility.Platform.Services;
    using Primavera.Extensibility.Platform;
    using Primavera.Extensibility.BusinessEntities;
    using Primavera.Extensibility.BusinessEntities.ExtensibilityService.EventArgs;
    using Primavera.Extensibility.Internal;

    
    public class BsPlataforma : Plataforma
    {
        #region overrides
        public override void AntesDeAbrirEmpresa(ref Boolean Cancel, ExtensibilityEventArgs e)
        {
            bool alteracoes = CriaCDU("CabecMovCBL", "CDU_Repartido", "bit", "0", "Repartido", "Repartido", false, true);
            // The non-short-circuiting |= makes the second field get created even when the first
            // call already returned true.
            alteracoes |= CriaCDU("DocumentosVenda", "CDU_SujeitoReparticao", "bit", "0", "Sujeito Reparticao", "Sujeito Reparticao", false, true);

            if (alteracoes) PSO.Dialogos.MostraAviso("Configurações adicionadas, necessário ir ao administrador na opção administração em Campos utilizador fazer reconstruir de todas dependencias e abrir ERP Primavera", StdBSTipos.IconId.PRI_Informativo, "");

            Cancel = alteracoes;  //Cancela abertura de empresa para ele aplicar mesmo as alterações feitas ao 
        }
        #endregion

        bool CriaCDU(string _tabela, string _campo, string _tipo, string _default, string _descricao, string _texto, Boolean _allowNull, Boolean _visivel)
        {
            string Sql;
            // col_length returns NULL for a missing column, so this is true only when the column
            // is about to be added; it is read before the ALTER below runs.
            bool alteracoes = BSO.ConsultaDataTable("Select col_length('dbo." + _tabela + "', '" + _campo + "')").Rows[0][0] == DBNull.Value;
            try
            {
                // The SQL guard repeats the existence check; with the calls above it becomes, for
                // example, Alter table dbo.CabecMovCBL add CDU_Repartido bit not null default 0.
                Sql = @"if col_length('dbo." + _tabela + "', '" + _campo + @"') is null
                                 Begin
                                    Alter table dbo." + _tabela + " add " + _campo + " " + _tipo + @" " + (_allowNull == true ? "" : " not null")
                + @" " + (_allowNull == false && string.IsNullOrEmpty(_default) ? "" : " default " + _default) + @"
                                 End";
                BSO.DSO.ExecuteSQL(Sql);
                // For non-nullable fields, any rows still NULL are set to the default value.
                if (_allowNull == false)
                {
                    Sql = @"update dbo." + _tabela + " Set " + _campo + " = " + _default + " where " + _campo + " is null";
                    BSO.DSO.ExecuteSQL(Sql);
                }

            }
            catch
            {
                //nao fazemos nada 
            }
            try
            {
                // Ordem is one past the highest order already registered for the table, or 1 when
                // the table has none yet.
                Sql = string.Format(@"if not exists (
	                            Select Top 1 1
	                            From dbo.StdCamposVar
	                            Where Tabela = '{0}'
		                            And Campo = '{1}'
                            )
                            Insert Into dbo.StdCamposVar (Tabela, Campo, Descricao, Texto, Visivel, Ordem)
                            Select Tabela =	   '{2}',
	                               Campo =	   '{3}',
	                               Descricao = '{4}',
	                               Texto =	   '{5}',
	                               Visivel =   {6},
	                               Ordem =	   isnull(max(Ordem), 0) + 1
                            From dbo.StdCamposVar
                            Where Tabela = '{7}'", _tabela, _campo, _tabela, _campo, _descricao, _texto, _visivel ? 1 : 0, _tabela);
                BSO.DSO.ExecuteSQL(Sql);
            }
            catch
            {
                //nao fazemos nada 
            }
            // The result comes only from the initial column check, not from whether either
            // statement succeeded.
            return alteracoes;
        }
    }
}
