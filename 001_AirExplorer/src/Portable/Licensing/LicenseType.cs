/*
 * Internal license kinds; Trial is 1 and Standard 2, so a default value of 0 matches neither.
 */
namespace Portable.Licensing
{
	internal enum LicenseType
	{
		Trial = 1,
		Standard = 2
	}
}
