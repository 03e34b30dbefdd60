using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SeldaVik.Core.Graphics.Geometry
{
    /// <summary>
    /// Settings of one kind of primitive; setters notify through PropertyChanged.
    /// </summary>
    public abstract class PrimitiveDescriptorBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public abstract string PrimitiveType { get; }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
