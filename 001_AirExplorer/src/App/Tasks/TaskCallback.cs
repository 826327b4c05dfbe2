/*
 * Defines a callback signature that takes one task object and returns nothing.
 */
using VNeGykIHG1R5Nv8aR4G;

namespace App.Tasks
{
	internal delegate void TaskCallback(nIILMPIJpy1rFpn8KiC task);
}
