// Stand-in for the Primavera ERP v10 (not the ERP): SQL Server can't be had here, so the plug-in's own
// T-SQL is rewritten for PostgreSQL, with only the rewrites that its statements need.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ErpBS100
{
    static class TSql
    {
        const RegexOptions Opcoes = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        public static string ParaPostgres(string sql)
        {
            sql = ForaDeTextos(sql, @"\bisnull\(", m => "coalesce(");
            sql = ForaDeTextos(sql, @"\bbit\b", m => "boolean");
            sql = ForaDeTextos(sql, @"\bconvert\(\s*(\w+)\s*,\s*([^()']+?)\s*\)", m => "cast(" + m.Groups[2] + " as " + m.Groups[1] + ")");
            // inteiros entre plicas, para que 0 e 1 sirvam também às colunas boolean
            sql = ForaDeTextos(sql, @"(?<![\w.])\d+(?![\w.])", m => "'" + m.Value + "'");
            int i = 0;
            sql = Nivel(sql, ref i);
            Match se = Regex.Match(sql, @"^\s*if\s+(.*?)\s+(?:begin\s+(.*)\s+end|((?:insert|update|delete|alter)\b.*?))\s*$", Opcoes);
            if (se.Success)
                sql = "do $$ begin if " + se.Groups[1] + " then " + (se.Groups[2].Success ? se.Groups[2] : se.Groups[3]) + "; end if; end $$";
            return sql;
        }

        static string ForaDeTextos(string sql, string padrao, MatchEvaluator troca)
        {
            return Regex.Replace(sql, "'[^']*'|" + padrao, m => m.Value[0] == '\'' ? m.Value : troca(m), Opcoes);
        }

        /// <summary>
        /// Reescreve um nível de parênteses (uma (sub)consulta), desde i até ao seu ')': os textos e os
        /// níveis de dentro ficam guardados à parte enquanto este é reescrito.
        /// </summary>
        static string Nivel(string sql, ref int i)
        {
            var texto = new StringBuilder();
            var partes = new List<string>();
            for (; i < sql.Length && sql[i] != ')'; i++)
            {
                if (sql[i] == '\'' || sql[i] == '(')
                {
                    int inicio = i++;
                    string parte = sql[inicio] == '\'' ? sql.Substring(inicio, sql.IndexOf('\'', i) - inicio + 1) : "(" + Nivel(sql, ref i) + ")";
                    if (sql[inicio] == '\'') i = inicio + parte.Length - 1;
                    partes.Add(parte);
                    texto.Append("\u0001" + (partes.Count - 1) + "\u0002");
                }
                else texto.Append(sql[i]);
            }
            string nivel = texto.ToString();
            // Top N → limit N no fim da sua (sub)consulta
            Match top = Regex.Match(nivel, @"\btop\s+(\S+)\s*", Opcoes);
            if (top.Success) nivel = nivel.Remove(top.Index, top.Length) + " limit " + top.Groups[1];
            // Nome = expr → expr As Nome, na lista do select
            nivel = Regex.Replace(nivel, @"(\bselect\s+)(.*?)(\s+from\b)", m => m.Groups[1] + string.Join(",",
                Regex.Split(m.Groups[2].Value, ",").Select(c => Regex.Replace(c, @"^(\s*)(\w+)\s*=(?!=)\s*(.*?)(\s*)$", "$1$3 As $2$4", Opcoes))) + m.Groups[3], Opcoes);
            // Outer Apply (...) a → Left Join Lateral (...) a On True
            nivel = Regex.Replace(nivel, @"\bouter\s+apply\s+(\u0001\d+\u0002\s*\w+)", "Left Join Lateral $1 On True", Opcoes);
            return Regex.Replace(nivel, @"\u0001(\d+)\u0002", m => partes[int.Parse(m.Groups[1].Value)]);
        }
    }
}
