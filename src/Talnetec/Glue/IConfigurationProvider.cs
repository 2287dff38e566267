
/*
 * Declares one parameterless hook with no result for applying a configuration.
 */
namespace Talnetec.Glue {
	public interface IConfigurationProvider {
		void SetConfiguration();
	}
}
