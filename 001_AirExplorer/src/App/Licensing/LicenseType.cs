/*
 * Names the license kinds starting at one, so a zero value (the enum default) matches no member.
 */
namespace App.Licensing
{
	internal enum LicenseType
	{
		Trial = 1,
		Standard
	}
}
