/*
 * Lists detail view kinds; zero, SubObjectUndefined, is the default.
 */
namespace PELTELOR.ElreVia.AlarmConfigurationEditors.AlarmClass
{
	public enum SubObject
	{
		SubObjectUndefined = 0,
		MessageNotifiable = 1,
		VariableNotifiable = 2,
		ExecuteNotifiable = 3,
		CallNotifiable = 4
	}
}
