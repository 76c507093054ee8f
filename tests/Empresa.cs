using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ErpBS100;
using Npgsql;
using StdPlatBS100;
using Xunit;
using _7LReparticaoCBL;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Testes
{
    /// <summary>Uma empresa nova em PostgreSQL para cada teste, com os dados de que os testes precisam.</summary>
    static class Empresa
    {
        /// <summary>
        /// Every test drops and recreates the "teste" database on this server.
        /// </summary>
        const string Servidor = "Host=localhost;Username=postgres;Password=postgres;Database=";
        const string Ligacao = Servidor + "teste";
        static readonly string Raiz = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../");

        /// <summary>Cria a empresa a partir dos esquemas e aponta-lhe a definição PRIMAVERA_EMPRESA; aberta, com tipos de documento, contas e centros.</summary>
        public static ErpBS Nova(bool abrir = true)
        {
            // Pooled connections to "teste" would keep PostgreSQL from dropping it.
            NpgsqlConnection.ClearAllPools();
            Executa(Servidor + "postgres", "drop database if exists teste");
            Executa(Servidor + "postgres", "create database teste");
            Executa(Ligacao, File.ReadAllText(Raiz + "stubs/empresa.sql") + File.ReadAllText(Raiz + "src/TDU_Per_Dep.sql"));
            NpgsqlConnection.ClearAllPools(); // search_path da base de dados nas ligações novas
            // Must be set before new ErpBS, which reads PRIMAVERA_EMPRESA when it is constructed.
            Environment.SetEnvironmentVariable("PRIMAVERA_EMPRESA", Ligacao);
            var bso = new ErpBS();
            if (abrir)
            {
                // Opening runs first because the third DocumentosVenda value fills
                // CDU_SujeitoReparticao, which the opening adds. FA is subject to repartition and
                // NC is not.
                Exemplo.Programa.AbreEmpresa(bso, new StdPlatBS());
                Sql(@"Insert Into DocumentosVenda Values ('FA', 'Fatura', true), ('NC', 'Nota de crédito', false);
                      Insert Into PlanoContas Values (2026, '211', 'Clientes', 'CC1'), (2026, '7211', 'Vendas', Null), (2026, '2433', 'IVA', 'CC1'),
                          (2026, '2781', 'Fee share', 'CC3'), (2026, '212', 'Clientes sem centro', Null);
                      Insert Into PlanoCentros Values (2026, 'CC1', 'Sede'), (2026, 'CC2', 'Filial'), (2026, 'CC3', 'Parceiros');");
            }
            return bso;
        }

        /// <summary>Um documento de venda com o seu movimento, já integrado; cada linha é "conta natureza valor". Devolve o Id do movimento.</summary>
        public static string Documento(string tipo, int numDoc, string data, bool repartido, params string[] linhas)
        {
            Guid doc = Guid.NewGuid(), mov = Guid.NewGuid();
            var sql = new StringBuilder();
            // Movements are created with CDU_Repartido already set as given, so a change to false
            // is visible.
            sql.AppendFormat("Insert Into CabecMovCBL Values ('{0}', 2026, 'V', '21', {1}, '{2}', {3});", mov, numDoc, doc, repartido);
            sql.AppendFormat("Insert Into CabecDoc Values ('{0}', '000', '{1}', '2026', {2}, '{3}', 123, '{4}');", doc, tipo, numDoc, data, mov);
            for (int i = 0; i < linhas.Length; i++)
            {
                string[] l = linhas[i].Split(' ');
                // "211 D 123" becomes Conta 211, Natureza D and Valor 123. Lines are numbered from
                // 1, all in lote 1.
                sql.AppendFormat("Insert Into Movimentos (IdCabec, Linha, Conta, Natureza, Valor, Lote) Values ('{0}', {1}, '{2}', '{3}', {4}, 1);", mov, i + 1, l[0], l[1], l[2]);
            }
            Sql(sql.ToString());
            return mov.ToString();
        }

        /// <summary>Uma linha de TDU_Per_Dep do documento FA numDoc; valores: centro, valor, centro de repartição, valor, conta fee share, valor.</summary>
        public static void Reparticao(int numDoc, string valores)
        {
            // CDU_Per is always 100 and the series is always '2026'.
            Sql("Insert Into TDU_Per_Dep (CDU_TipoDoc, CDU_Serie, CDU_NumDoc, CDU_Per, CDU_Cen_Cus, CDU_Valor_Cen_Cus, CDU_Conta_Interna, CDU_Valor_Interna, "
                + "CDU_Conta_Externa, CDU_Valor_Externa) Values ('FA', '2026', " + numDoc + ", 100, " + valores + ")");
        }

        public static object Sql(string sql) { return Executa(Ligacao, sql); }

        static object Executa(string ligacao, string sql)
        {
            using (var cn = new NpgsqlConnection(ligacao))
            {
                cn.Open();
                return new NpgsqlCommand(sql, cn).ExecuteScalar();
            }
        }

        /// <summary>O formulário, aberto como o exemplo o abre.</summary>
        public static FDU_ReparticaoCBL Formulario(ErpBS bso)
        {
            var form = new FDU_ReparticaoCBL { BSO = bso, PSO = new StdPlatBS() };
            form.Show();
            return form;
        }

        public static T Campo<T>(this Form form, string nome)
        {
            // Reads a private field by name. A wrong name yields null from GetField and then a
            // NullReferenceException.
            return (T)form.GetType().GetField(nome, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public static void Clica(this Form form, string botao) { form.Campo<ToolStripButton>(botao).PerformClick(); }
    }
}
