namespace Elrivia.OptiToolsStudio.Properties {
    using System;
    using System.IO;
    
    
    /// <summary>
    ///   The program's embedded files (register.pdf and Instruction.pdf beside this file), read as
    ///   embedded manifest resources.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        internal Resources() {
        }
        
        /// <summary>
        ///   The registration guide (PDF).
        /// </summary>
        internal static byte[] register {
            get {
                return ReadBytes("Elrivia.OptiToolsStudio.Properties.register.pdf");
            }
        }
        
        /// <summary>
        ///   The instructions (PDF).
        /// </summary>
        internal static byte[] Instruction {
            get {
                return ReadBytes("Elrivia.OptiToolsStudio.Properties.Instruction.pdf");
            }
        }
        
        private static byte[] ReadBytes(string name) {
            using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream(name))
            using (MemoryStream copy = new MemoryStream()) {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }
    }
}
