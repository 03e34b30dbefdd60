using System.Runtime.InteropServices;
using Zio;


namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// A code chunk provided by the application that can be used by a shader compiler
    /// </summary>
    [ComVisible(false)]  
    public class FileSystemShaderPart  : IShaderPart
    {
        private readonly IFileSystem readFileSystem;
        private readonly string includeName;
        private readonly UPath path;

        /// <summary>
        /// The file is not read here. Code reads it from readFileSystem on every access, so edits
        /// show up at the next include.
        /// </summary>
        public FileSystemShaderPart(IFileSystem readFileSystem, string includeName, UPath path)
        {
            this.readFileSystem = readFileSystem;
            this.includeName = includeName;
            this.path = path;
        }

        public string IncludeName => includeName;
        public string Code => this.readFileSystem.ReadAllText(path);
    }

    /// <summary>
    /// A code chunk provided by the application that can be used by a shader compiler
    /// </summary>
    [ComVisible(false)]  
    public class StringShaderPart  : IShaderPart
    {
        private readonly string includeName;
        private readonly string code;

        /// <summary>
        /// The code is kept as given. IncludeName is the name an include directive must use to
        /// reach it.
        /// </summary>
        public StringShaderPart(string includeName, string code)
        {
            this.includeName = includeName;
            this.code = code;
        }

        public string IncludeName => includeName;
        public string Code => code;
    }
}
