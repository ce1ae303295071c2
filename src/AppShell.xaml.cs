/*
 * Builds the app's navigation shell from its XAML markup.
 */
namespace DalriRio
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
