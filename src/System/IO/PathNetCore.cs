using System;
using System.IO;
using System.Text;

namespace System.IO
{
	/// <summary>
	/// Relative-path helper using Windows separators. Comparison is always OrdinalIgnoreCase, so
	/// paths differing only in letter case count as equal.
	/// </summary>
	public static class PathNetCore
	{
		public static readonly char DirectorySeparatorChar = '\\';
		public static readonly char AltDirectorySeparatorChar = '/';
		public static readonly char VolumeSeparatorChar = ':';
		public static readonly char PathSeparator = ';';

		/// <summary>
		/// The result uses '\' separators, e.g. going from C:\Foo\Bar to C:\Foo\Baz gives ..\Baz. A
		/// null or empty argument throws ArgumentNullException.
		/// </summary>
		public static string GetRelativePath(string relativeTo, string path) => GetRelativePath(relativeTo, path, StringComparison);

		private static string GetRelativePath(string relativeTo, string path, StringComparison comparisonType)
		{
			if (string.IsNullOrEmpty(relativeTo)) throw new ArgumentNullException(nameof(relativeTo));
			if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));

			// Both sides are made absolute first, so relative inputs are resolved against the
			// current directory.
			relativeTo = Path.GetFullPath(relativeTo);
			path = Path.GetFullPath(path);

			// Need to check if the roots are different- if they are we need to return the "to" path.
			if (!PathInternalNetCore.AreRootsEqual(relativeTo, path, comparisonType))
				return path;

			int commonLength = PathInternalNetCore.GetCommonPathLength(relativeTo, path, comparisonType == StringComparison.OrdinalIgnoreCase);

			// If there is nothing in common they can't share the same root, return the "to" path as is.
			if (commonLength == 0)
				return path;

			// Trailing separators aren't significant for comparison
			int relativeToLength = relativeTo.Length;
			if (PathInternalNetCore.EndsInDirectorySeparator(relativeTo))
				relativeToLength--;

			bool pathEndsInSeparator = PathInternalNetCore.EndsInDirectorySeparator(path);
			int pathLength = path.Length;
			if (pathEndsInSeparator)
				pathLength--;

			// If we have effectively the same path, return "."
			if (relativeToLength == pathLength && commonLength >= relativeToLength) return ".";

			// We have the same root, we need to calculate the difference now using the
			// common Length and Segment count past the length.
			//
			// Some examples:
			//
			//  C:\Foo C:\Bar L3, S1 -> ..\Bar
			//  C:\Foo C:\Foo\Bar L6, S0 -> Bar
			//  C:\Foo\Bar C:\Bar\Bar L3, S2 -> ..\..\Bar\Bar
			//  C:\Foo\Foo C:\Foo\Bar L7, S1 -> ..\Bar



			int componentCount = 0;
			var sb = new StringBuilder();
			// Add parent segments for segments past the common on the "from" path
			if (commonLength < relativeToLength)
			{
				sb.Append("..");

				// Each separator left in the "from" path past the common prefix adds one more ".."
				// segment.
				for (int i = commonLength + 1; i < relativeToLength; i++)
				{
					if (PathInternalNetCore.IsDirectorySeparator(relativeTo[i]))
					{
						sb.Append(PathNetCore.DirectorySeparatorChar);
						sb.Append("..");
					}
				}
			}
			else if (PathInternalNetCore.IsDirectorySeparator(path[commonLength]))
			{
				// No parent segments and we need to eat the initial separator
				//  (C:\Foo C:\Foo\Bar case)
				commonLength++;
			}

			// Now add the rest of the "to" path, adding back the trailing separator
			int differenceLength = pathLength - commonLength;
			if (pathEndsInSeparator)
				differenceLength++;

			if (differenceLength > 0)
			{
				// A separator goes only between leading ".." segments and the remainder, never at
				// the start.
				if (sb.Length > 0)
				{
					sb.Append(PathNetCore.DirectorySeparatorChar);
				}

				sb.Append(path, commonLength, differenceLength);
			}

			return sb.ToString();
		}

		internal static StringComparison StringComparison
		{
			get
			{
				return StringComparison.OrdinalIgnoreCase;
			}
		}
	}
}
