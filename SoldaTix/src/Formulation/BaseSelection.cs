/*
 * Represents a formulation base choice that is either automatic or one given base. The factory's
 * virtual methods create each kind and can be overridden. Reading Base on an automatic selection
 * throws ApplicationException instead of returning null, so callers check AutoBaseSelect first.
 */
using SoldaTix.Paint;

namespace SoldaTix.Formulation
{
	public class BaseSelectionFactory
	{
		public virtual BaseSelection CreateAutoBaseSelection()
		{
			return new BaseSelection();
		}

		public virtual BaseSelection CreateBaseSelection(IBase selectedBase)
		{
			return new BaseSelection(selectedBase);
		}
	}

	public class BaseSelection : IBaseSelection
	{
		private IBase _base;

		public BaseSelection()
		{
			AutoBaseSelect = true;
		}

		public BaseSelection(IBase theBase)
		{
			AutoBaseSelect = false;
			Base = theBase;
		}

		public bool AutoBaseSelect { get; private set; }

		public IBase Base
		{
			get
			{
				if(AutoBaseSelect)
				{
					throw new System.ApplicationException("BaseSelection is 'Auto Base Select', so no 'Base' is available");
				}
				return _base;
			}
			private set { _base = value; }
		}
	}
}
