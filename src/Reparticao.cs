/*
 * Plain data holder with three settable properties: a flag, a cost-centre string and a decimal
 * amount. The constructor sets nothing.
 */
using Primavera.Extensibility.BusinessEntities.ExtensibilityService.EventArgs;
using System.Windows.Forms;
using Primavera.Extensibility;
using VndBE100;
using Primavera.Extensibility.Sales.Editors;

namespace _7LReparticaoCBL
{
    internal class Reparticao
    {
        internal Reparticao()
        {
        }

        public bool TemPrincipal { get; set; }
        public string CentroCusto { get; set; }
        public decimal Valor { get; set; }
    }

}
