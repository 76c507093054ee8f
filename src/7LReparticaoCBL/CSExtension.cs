using Primavera.Extensibility.BusinessEntities.ExtensibilityService.EventArgs;
using Primavera.Extensibility.CustomForm.Base;
using System.Windows.Forms;
using Primavera.Extensibility.Constants;
using Primavera.Extensibility.Constants.Accounting;
using Primavera.Extensibility.Extensions;
using Primavera.Extensibility;
using Primavera.Extensibility.Sales.BusinessEntities;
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
