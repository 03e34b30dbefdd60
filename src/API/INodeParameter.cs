/*
 * Declares a node parameter with metadata, a string named Persist, a string setter, an untyped raw
 * value and three flags. The generic form adds IParameter of T.
 */
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;



namespace SeldaVik.API
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface INodeParameter : IParameter
    {
        PropertyMetadata Metadata { get; }
        string Persist { get; }

        void SetValueAsString(string value);

        object RawValue { get; }

        bool HideInInspector { get; set; }

        bool MarkedAsConnected { get;}

        bool NonExposable { get; set; }
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public interface INodeParameter<T> : INodeParameter, IParameter<T>
    {
    }
}
