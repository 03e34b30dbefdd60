using System.Resources;

namespace SeldaVik.Graphics.Direct3D11 {
}
