// Stand-in for the Primavera ERP v10 (not the ERP): the business entities that the plug-in uses
// (StdBE100, CblBE100, VndBE100), with only the members that it calls.
using System;
using System.Collections.Generic;

namespace StdBE100
{
    public class StdBECampo
    {
        public object Valor { get; set; }
    }

    /// <summary>Campos de utilizador (CDU_) de uma entidade, pelo nome.</summary>
    public class StdBECampos : Dictionary<string, StdBECampo>
    {
        public StdBECampos() : base(StringComparer.OrdinalIgnoreCase) { }
    }
}

namespace VndBE100
{
    public class VndBEDocumentoVenda
    {
        public string Tipodoc { get; set; }
    }
}

namespace CblBE100
{
    public class CblBEDocumento
    {
        public string ID { get; set; }
        public string Modulo { get; set; }
        public string IdDocOrigem { get; set; }
        public int Ano { get; set; }
        public string Diario { get; set; }
        public int NumDiario { get; set; }
        public CblBELinhas<CblBELinhaDocGeral> LinhasGeral { get; } = new CblBELinhas<CblBELinhaDocGeral>();
        public CblBELinhas<CblBELinhaDocCentros> LinhasCentros { get; } = new CblBELinhas<CblBELinhaDocCentros>();
        public StdBE100.StdBECampos CamposUtil { get; } = new StdBE100.StdBECampos();
    }

    public class CblBELinhas<T> : List<T>
    {
        public void Insere(T linha) { Add(linha); }
        public void RemoveTodos() { Clear(); }
    }

    /// <summary>O que as linhas gerais e as linhas de centros têm em comum; cada propriedade é uma coluna da sua tabela.</summary>
    public abstract class CblBELinhaDoc
    {
        public string ContaOrigem { get; set; }
        public string Descricao { get; set; }
        public string Natureza { get; set; }
        public string TipoLinha { get; set; }
        public int Lote { get; set; }
        public decimal Valor { get; set; }
        public decimal ValorOrigem { get; set; }
        public decimal ValorAlt { get; set; }
        public double Cambio { get; set; }
        public double CambioOrigem { get; set; }
        public double CambioMAlt { get; set; }
    }

    public class CblBELinhaDocGeral : CblBELinhaDoc
    {
        public string Conta { get; set; }
        public string Iva { get; set; }
        public string Moeda { get; set; }
    }

    public class CblBELinhaDocCentros : CblBELinhaDoc
    {
        public string Centro { get; set; }
    }
}
