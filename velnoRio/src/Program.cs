using System.ServiceProcess;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace velnoRio
{
    static class Program
    {
        static void Main()
        {
#if DEBUG
            System.Windows.Forms.Application.Run(new ClientApp());
#else
            ServiceBase.Run(new TCPServer());
#endif
        }
    }
}
