namespace PELTELOR.ElreVia.AlarmConfigurationObjects
{
	public partial class AlarmConfigurationObject
	{
	}
}
