/*
 * Lists the template formats, numbered from zero in a fixed order.
 */
namespace Fenlaza.IDKit.Enums
{
	public enum TemplateFormat
	{
		INTERNAL = 0,
		ICS = 1,
		ANSI = 2,
		ISO = 3,
		ANSI_PLUS = 4,
		ISO_PLUS = 5
	}
}
