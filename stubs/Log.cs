// Stand-in for the engine's Log (namespace Engine): Fatal throws, Error and Warning write to standard error.
using System;

namespace Engine
{
	public static class Log
	{
		public static void Fatal( string format, params object[] args )
		{
			throw new InvalidOperationException( args.Length == 0 ? format : string.Format( format, args ) );
		}

		public static void Error( string format, params object[] args )
		{
			Console.Error.WriteLine( "Error: " + ( args.Length == 0 ? format : string.Format( format, args ) ) );
		}

		public static void Warning( string format, params object[] args )
		{
			Console.Error.WriteLine( "Warning: " + ( args.Length == 0 ? format : string.Format( format, args ) ) );
		}
	}
}
