// Stand-in for the Primavera ERP v10 (not the ERP): the platform's dialogs (StdPlatBS100), which print
// to the console, and the extensibility base classes that the plug-in derives from; the host program
// creates the plug-in's classes, sets BSO, PSO and the documents, and raises the events.
using ErpBS100;
using StdPlatBS100;
using CblBE100;
using VndBE100;
using Primavera.Extensibility.BusinessEntities.ExtensibilityService.EventArgs;

namespace StdPlatBS100
{
    public static class StdBSTipos
    {
        public enum IconId { PRI_Informativo }
    }

    public class StdBSDialogos
    {
        public void MostraAviso(string texto, StdBSTipos.IconId icone, string detalhe)
        {
            System.Console.WriteLine("[{0}] {1} {2}", icone, texto, detalhe);
        }
    }

    public class StdPlatBS
    {
        public StdBSDialogos Dialogos { get; } = new StdBSDialogos();
    }
}

namespace Primavera.Extensibility.BusinessEntities.ExtensibilityService.EventArgs
{
    public class ExtensibilityEventArgs : System.EventArgs { }
}

namespace Primavera.Extensibility.Platform.Services
{
    public class Plataforma
    {
        public ErpBS BSO { get; set; }
        public StdPlatBS PSO { get; set; }
        public virtual void AntesDeAbrirEmpresa(ref bool Cancel, ExtensibilityEventArgs e) { }
    }
}

namespace Primavera.Extensibility.Sales.Editors
{
    public class EditorVendas
    {
        public ErpBS BSO { get; set; }
        public VndBEDocumentoVenda DocumentoVenda { get; set; }
        public CblBEDocumento DocumentoCBL { get; set; }
        public virtual void DepoisDeIntegrar(ExtensibilityEventArgs e) { }
    }
}

namespace Primavera.Extensibility.Accounting.Editors
{
    public class EditorMovimentos
    {
        public ErpBS BSO { get; set; }
        public CblBEDocumento Documento { get; set; }
        public virtual void AntesDeGravar(ref bool Cancel, ExtensibilityEventArgs e) { }
    }
}

namespace Primavera.Extensibility.Internal.Editors
{
    public class UtilLigacaoCBL
    {
        public ErpBS BSO { get; set; }
        public CblBEDocumento DocumentoCBL { get; set; }
        public virtual void AntesDeIntegrarCBL(ref bool Cancel, ExtensibilityEventArgs e) { }
    }
}

namespace Primavera.Extensibility.CustomForm
{
    public class CustomForm : System.Windows.Forms.Form
    {
        public ErpBS BSO { get; set; }
        public StdPlatBS PSO { get; set; }
    }
}
