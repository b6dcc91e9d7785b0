/*
 * One cache key member, ClientSettings, with value 0.
 */
namespace DordaNix.Library.Types;

public enum CachedDataKey
{
	ClientSettings
}
