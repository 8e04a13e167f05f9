namespace Mail2SharePoint {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "9.0.0.0")]
    internal sealed partial class Globals {
        
        private Globals() {
        }
        
        private static M2SAddin _M2SAddin;
        
        internal static M2SAddin M2SAddin {
            get {
                return _M2SAddin;
            }
            set {
                _M2SAddin = value;
            }
        }
    }
}
