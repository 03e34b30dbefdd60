/*
 * Fixed text content: TextContent returns the constructor's string and the setter discards what it
 * is given, so the text never changes after construction.
 */
namespace SeldaVik.Core.Serialization
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class StaticTextSerializableContent : ITextSerializableContent
    {
        public StaticTextSerializableContent(string content)
        {
            this.content = content;
        }

        public string TextContent 
        { 
            get 
            {
                return content;
            } 
            set 
            {
                // Inert implementation
            } 
        }

        private readonly string content;
    }
}
