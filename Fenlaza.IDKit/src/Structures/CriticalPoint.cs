/*
 * Holds the position, angle byte and type (core or delta) of a critical point.
 */
using System;
using Fenlaza.IDKit.Enums;

namespace Fenlaza.IDKit.Structures
{
	public struct CriticalPoint
	{
		public Byte Angle;
		public UInt16 X;
		public UInt16 Y;
		public CriticalPointType Type;
	}
}
