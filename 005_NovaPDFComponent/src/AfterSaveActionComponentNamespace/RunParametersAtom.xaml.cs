using WAFramework;

namespace NovaPDFComponent.AfterSaveActionComponentNamespace
{
    /// <summary>
    /// Interaction logic for RunParametersAtom.xaml
    /// </summary>
    public partial class RunParametersAtom : Atom
    {
        /// <summary>
        /// The parameters handed to the application, and the window state it starts in: each
        /// option button stands for one RunType through RunAsConverter.
        /// </summary>
        public RunParametersAtom()
        {
            InitializeComponent();
        }
    }
}
