using System;

namespace System.IO
{
	/// <summary>
	/// The path rules that PathNetCore.GetRelativePath rests on: separators, roots and the common part of two paths.
	/// </summary>
	internal static class PathInternalNetCore
	{
		internal static bool IsDirectorySeparator(char c) => c == PathNetCore.DirectorySeparatorChar || c == PathNetCore.AltDirectorySeparatorChar;

		internal static bool EndsInDirectorySeparator(string path) => path.Length > 0 && IsDirectorySeparator(path[path.Length - 1]);

		internal static bool AreRootsEqual(string first, string second, StringComparison comparisonType)
		{
			return string.Equals(Path.GetPathRoot(first), Path.GetPathRoot(second), comparisonType);
		}

		/// <summary>
		/// The length of the part that both paths share, ending at a whole segment.
		/// </summary>
		internal static int GetCommonPathLength(string first, string second, bool ignoreCase)
		{
			int count = 0;
			while (count < first.Length && count < second.Length
				&& (first[count] == second[count] || (ignoreCase && char.ToUpperInvariant(first[count]) == char.ToUpperInvariant(second[count]))))
				count++;

			if (count == 0)
				return 0;
			if (count == first.Length && (count == second.Length || IsDirectorySeparator(second[count])))
				return count;
			if (count == second.Length && IsDirectorySeparator(first[count]))
				return count;

			while (count > 0 && !IsDirectorySeparator(first[count - 1]))
				count--;
			return count;
		}
	}
}
