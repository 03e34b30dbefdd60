using SeldaVik.Core.Data.Types;
using SeldaVik.Core.Dispatching;
using System.Resources;

namespace SeldaVik.Graphics.Direct3D11.Algoithms {
}
