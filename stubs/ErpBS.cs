// Stand-in for the Primavera ERP v10 (not the ERP): its business engine (ErpBS100.ErpBS, the BSO), with
// only the members that the plug-in calls. The company is a PostgreSQL database (schema empresa.sql),
// reached through the setting PRIMAVERA_EMPRESA (a connection string; default: this machine).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using CblBE100;
using Npgsql;

namespace ErpBS100
{
    public class ErpBS
    {
        internal readonly string Ligacao = Environment.GetEnvironmentVariable("PRIMAVERA_EMPRESA")
            ?? "Host=localhost;Username=postgres;Password=postgres;Database=primavera";

        public ErpBS()
        {
            DSO = new ErpDSO(this);
            string empresa = new NpgsqlConnectionStringBuilder(Ligacao).Database;
            Contexto = new ErpContexto { CodEmp = empresa, IDNome = empresa };
            Vendas = new ErpVendas { TabVendas = new ErpTabela(this, "DocumentosVenda", "Documento"), Documentos = new ErpTabela(this, "CabecDoc", "Id") };
            Contabilidade = new ErpContabilidade
            {
                Documentos = new CblDocumentos(this),
                PlanoContas = new ErpTabela(this, "PlanoContas", "Conta"),
                CentrosCusto = new ErpTabela(this, "PlanoCentros", "Centro")
            };
        }

        public ErpDSO DSO { get; }
        public ErpContexto Contexto { get; }
        public ErpVendas Vendas { get; }
        public ErpContabilidade Contabilidade { get; }

        /// <summary>Corre uma consulta T-SQL; as colunas voltam escritas como o SQL as escreve.</summary>
        public DataTable ConsultaDataTable(string sql)
        {
            DataTable dt = Consulta(TSql.ParaPostgres(sql));
            // PostgreSQL gives unquoted column names in lower case, so each column is renamed to
            // the first spelling of that word in the SQL, matched ignoring case. A column not
            // written in the SQL, as with select *, keeps its lower-case name, whereas SQL Server
            // gives a table's columns as the table declares them.
            var nomes = Regex.Matches(sql, @"\w+").Cast<Match>().GroupBy(m => m.Value.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First().Value);
            foreach (DataColumn coluna in dt.Columns)
                if (nomes.TryGetValue(coluna.ColumnName, out string nome)) coluna.ColumnName = nome;
            return dt;
        }

        internal DataTable Consulta(string sql, params object[] parametros)
        {
            var dt = new DataTable();
            using (var cn = new NpgsqlConnection(Ligacao))
                new NpgsqlDataAdapter(Comando(cn, sql, parametros)).Fill(dt);
            return dt;
        }

        internal object Executa(string sql, params object[] parametros)
        {
            using (var cn = new NpgsqlConnection(Ligacao))
            {
                cn.Open();
                object valor = Comando(cn, sql, parametros).ExecuteScalar();
                return valor == DBNull.Value ? null : valor;
            }
        }

        static NpgsqlCommand Comando(NpgsqlConnection cn, string sql, object[] parametros)
        {
            var cmd = new NpgsqlCommand(sql, cn);
            for (int i = 0; i < parametros.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, parametros[i] ?? DBNull.Value);
            return cmd;
        }
    }

    public class ErpDSO
    {
        readonly ErpBS bs;
        internal ErpDSO(ErpBS bs) { this.bs = bs; }

        /// <summary>Corre uma instrução T-SQL.</summary>
        public void ExecuteSQL(string sql) { bs.Executa(TSql.ParaPostgres(sql)); }
    }

    public class ErpContexto
    {
        public string CodEmp { get; set; }
        public string IDNome { get; set; }
    }

    public class ErpVendas
    {
        public ErpTabela TabVendas { get; set; }
        public ErpTabela Documentos { get; set; }
    }

    public class ErpContabilidade
    {
        public CblDocumentos Documentos { get; set; }
        public ErpTabela PlanoContas { get; set; }
        public ErpTabela CentrosCusto { get; set; }
    }

    /// <summary>Uma tabela da empresa lida pela sua chave (e pelo ano, nas tabelas da contabilidade).</summary>
    public class ErpTabela
    {
        readonly ErpBS bs;
        readonly string tabela, chave;
        internal ErpTabela(ErpBS bs, string tabela, string chave) { this.bs = bs; this.tabela = tabela; this.chave = chave; }

        public dynamic DaValorAtributo(string valorChave, string campo)
        {
            return bs.Executa("select " + campo + " from " + tabela + " where " + chave + " = @p0", valorChave);
        }

        public dynamic DaValorAtributoID(string id, string campo)
        {
            return bs.Executa("select " + campo + " from " + tabela + " where " + chave + " = @p0", new Guid(id));
        }

        public dynamic DaValorAtributo(int ano, string valorChave, string campo)
        {
            return bs.Executa("select " + campo + " from " + tabela + " where Ano = @p0 and " + chave + " = @p1", ano, valorChave);
        }

        public bool Existe(int ano, string valorChave)
        {
            return bs.Executa("select 1 from " + tabela + " where Ano = @p0 and " + chave + " = @p1", ano, valorChave) != null;
        }
    }

    /// <summary>Os movimentos da contabilidade: cabeçalho (CabecMovCBL), linhas gerais (Movimentos) e linhas de centros (MovimentosCentros).</summary>
    public class CblDocumentos
    {
        readonly ErpBS bs;
        internal CblDocumentos(ErpBS bs) { this.bs = bs; }

        public CblBEDocumento EditaID(string id)
        {
            var doc = new CblBEDocumento();
            DataRow cabec = bs.Consulta("select * from CabecMovCBL where Id = @p0", new Guid(id)).Rows[0];
            Preenche(doc, cabec);
            foreach (DataColumn coluna in cabec.Table.Columns.Cast<DataColumn>().Where(c => c.ColumnName.StartsWith("cdu_")))
                doc.CamposUtil[coluna.ColumnName] = new StdBE100.StdBECampo { Valor = cabec[coluna] };
            Carrega(doc.LinhasGeral, "Movimentos", id);
            Carrega(doc.LinhasCentros, "MovimentosCentros", id);
            return doc;
        }

        public void Actualiza(CblBEDocumento doc)
        {
            foreach (var campo in doc.CamposUtil)
                ActualizaValorAtributoID(doc.ID, campo.Key, campo.Value.Valor);
            Grava(doc.LinhasGeral, "Movimentos", doc.ID);
            Grava(doc.LinhasCentros, "MovimentosCentros", doc.ID);
        }

        public void ActualizaValorAtributoID(string id, string campo, object valor)
        {
            bs.Executa("update CabecMovCBL set " + campo + " = @p1 where Id = @p0", new Guid(id), valor);
        }

        static void Preenche(object entidade, DataRow linha)
        {
            foreach (var p in entidade.GetType().GetProperties().Where(p => p.CanWrite && linha.Table.Columns.Contains(p.Name)))
                if (linha[p.Name] != DBNull.Value)
                    p.SetValue(entidade, p.PropertyType == typeof(string) ? linha[p.Name].ToString() : Convert.ChangeType(linha[p.Name], p.PropertyType));
        }

        void Carrega<T>(CblBELinhas<T> linhas, string tabela, string id) where T : new()
        {
            foreach (DataRow linha in bs.Consulta("select * from " + tabela + " where IdCabec = @p0 order by Linha", new Guid(id)).Rows)
            {
                var l = new T();
                Preenche(l, linha);
                linhas.Insere(l);
            }
        }

        void Grava<T>(IEnumerable<T> linhas, string tabela, string id)
        {
            bs.Executa("delete from " + tabela + " where IdCabec = @p0", new Guid(id));
            var colunas = typeof(T).GetProperties();
            int n = 0;
            foreach (T l in linhas)
            {
                var valores = new List<object> { new Guid(id), ++n };
                valores.AddRange(colunas.Select(p => p.GetValue(l)));
                bs.Executa("insert into " + tabela + " (IdCabec, Linha, " + string.Join(", ", colunas.Select(p => p.Name))
                    + ") values (" + string.Join(", ", valores.Select((v, i) => "@p" + i)) + ")", valores.ToArray());
            }
        }
    }
}
