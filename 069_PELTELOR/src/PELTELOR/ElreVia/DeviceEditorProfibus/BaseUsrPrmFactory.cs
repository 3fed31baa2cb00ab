/*
 * Abstract base for user-parameter factories: it keeps the page helper and the parameter id given
 * at construction, exposes the helper, and leaves container and provider creation to subclasses.
 */
using PELTELOR.ElreVia.DeviceObject;


namespace PELTELOR.ElreVia.DeviceEditorProfibus
{
	abstract class BaseUsrPrmFactory : IUsrPrmFactory
	{
        protected DPEditorPageHelper _helper;
		protected int _idSymbolic;

		public BaseUsrPrmFactory(DPEditorPageHelper helper, int idSymbolic)
		{
			_helper = helper;
			_idSymbolic = idSymbolic;
		}

		#region IUsrPrmFactory Members
		public abstract IUsrPrmContainer CreateContainer(bool bToModify);

        public abstract IExtUsrPrmDataProvider CreateProvider(bool bToModify);

		public DPEditorPageHelper Helper
		{
			get
			{
				return _helper;
			}
		}
		#endregion
	}
}
