/*
 * Groups the compute entry points of one effect file that the 3D fluid solver runs: advection of
 * velocity, temperature and density, buoyancy, divergence, Jacobi pressure iterations, gradient
 * subtraction and emission. Each field carries a descriptor naming its entry point, nothing in
 * this class assigns the fields, and each accessor only returns one of them. FluidSolver3d gets an
 * instance from the device's shader collection factory and calls these accessors in a fixed order
 * during its Apply step.
 */
using SeldaVik.Core;
using SeldaVik.Core.Graphics;

namespace SeldaVik.Graphics.Direct3D11.Algorithms 
{
	[ShaderCollection("Fluid solver 3d", SchaderCollectionStorage.PreferShared)]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class Fluid3dShaders : System.IDisposable
	{
		/// <summary>
		/// All eight descriptors name the same effect file and differ only in the entry point, so
		/// adding a pass means a new field, an accessor and a Dispose line.
		/// </summary>
		[ShaderDescriptor("/fx/algorithms//fluids/Fluid3d.fx", "CS_Advect_Velocity", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource advectVelocity;

		[ShaderDescriptor("/fx/algorithms//fluids/Fluid3d.fx", "CS_Advect_Temperature", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource advectTemperature;

		[ShaderDescriptor("/fx/algorithms//fluids/Fluid3d.fx", "CS_Advect_Density", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource advectDensity;

		[ShaderDescriptor("/fx/algorithms//fluids/Fluid3d.fx", "CS_Buoyancy", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource buoyancy;

		[ShaderDescriptor("/fx/algorithms//fluids/Fluid3d.fx", "CS_SubtractGradient", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource gradient;

		[ShaderDescriptor("/fx/algorithms//fluids/Fluid3d.fx", "CS_Jacobi", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource jacobi;

		[ShaderDescriptor("/fx/algorithms//fluids/Fluid3d.fx", "CS_Divergence", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource divergrence;

		[ShaderDescriptor("/fx/algorithms//fluids/Fluid3d.fx", "CS_Emit", ShaderByteCodeType.ComputeShader)]
		ComputeShaderResource emit;


		public ComputeShaderResource AdvectVelocity()
		{
			return advectVelocity;
		}

		public ComputeShaderResource AdvectTemperature()
		{
			return advectTemperature;
		}

		public ComputeShaderResource AdvectDensity()
		{
			return advectDensity;
		}

		public ComputeShaderResource Buoyancy()
		{
			return buoyancy;
		}

		public ComputeShaderResource SubtractGradient()
		{
			return gradient;
		}

		public ComputeShaderResource Jacobi()
		{
			return jacobi;
		}

		public ComputeShaderResource Divergence()
		{
			return divergrence;
		}


		public ComputeShaderResource Emit()
		{
			return emit;
		}

		/// <summary>
		/// All eight fields are disposed, in an order that differs from declaration but covers each
		/// one.
		/// </summary>
		public void Dispose()
		{
			Utilities.SafeDispose(ref advectVelocity);
			Utilities.SafeDispose(ref advectDensity);
			Utilities.SafeDispose(ref advectTemperature);
			Utilities.SafeDispose(ref buoyancy);
			Utilities.SafeDispose(ref gradient);
			Utilities.SafeDispose(ref jacobi);
			Utilities.SafeDispose(ref divergrence);
			Utilities.SafeDispose(ref emit);
		}
	}
}
