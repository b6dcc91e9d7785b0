/*
 * Three progress states: Ready (0), InProgress (1) and Completed (2).
 */
namespace DordaNix.Library.Types;

public enum CurrentStatusCodeType
{
	Ready,
	InProgress,
	Completed
}
