/*
 * Common base for dispensers that holds the dispenser index and a settings wrapper. Each optional
 * operation is a pair: a capability flag that returns false here, and a method that throws
 * NotImplementedException. A subclass enables an operation by overriding both members of the pair.
 * The abstract members are the operations every dispenser must provide.
 */
using System;
using System.Collections.Generic;

namespace Dalmelor.Dispensers {
	abstract class DispenserBase : IDispenser {
		private readonly int _dispenserIndex;
		/// <summary>
		/// Built by the static CreateSettingsWrapper hook during construction, so any replacement
		/// of the hook must be in place before the dispenser is created.
		/// </summary>
		protected readonly ISettingsWrapper Settings = CreateSettingsWrapper();

		protected DispenserBase(int dispenserIndex) {
			_dispenserIndex = dispenserIndex;
		}

		/// <summary>
		/// Replaceable static factory for the settings wrapper. Changing it affects only dispensers
		/// constructed afterwards, because the Settings field is filled once per instance.
		/// </summary>
		public static CreateSettingsWrapperHandler CreateSettingsWrapper = () => new SettingsWrapper();

		public virtual bool IsResetSupported {
			get { return false; }
		}

		public int DispenserIndex {
			get { return _dispenserIndex; }
		}

		public virtual void Purge(string canister, Action<int, string> callbackAction) {
			throw new NotImplementedException();
		}

		public virtual bool IsCleanNozzlesSupported {
			get { return false; }
		}

		public virtual void CleanNozzles(Action<int, string> cleanCallback) {
			throw new NotImplementedException();
		}

		public virtual void Shutdown(Action<int, string> shutdownComplete) {
			throw new NotImplementedException("Shutdown not impelmented");
		}

		public virtual bool IsRecirculateSupported {
			get { return false; }
		}

		public virtual void SmartPurge(Action<int, string> purgeAction) {
			throw new NotImplementedException();
		}

		public virtual bool IsPurgeSupported {
			get { return false; }
		}

		public virtual bool IsPurgeAllSupported {
			get { return false; }
		}

		public virtual bool IsShutdownSupported {
			get { return false; }
		}

		public virtual bool IsSmartPurgeSupported {
			get { return false; }
		}

		public virtual bool IsAgitationSupported {
			get { return false; }
		}

		/// <summary>
		/// Both accessors throw here. Only a subclass that also overrides IsRecirculateSupported to
		/// true supplies working accessors.
		/// </summary>
		public virtual bool Recirculate {
			get {throw new NotImplementedException();}
			set {throw new NotImplementedException();}
		}

		public virtual void Reset(Action<int, string> resetCallback) {
			throw new NotImplementedException();
		}

		public abstract void PurgeAll(Action<int, string> purgeAction);

		public abstract void FillToMax(string canister, Action<int, string> callbackAction);

		public abstract void Agitate();

		public abstract void GetCanisterSettings(Action<List<CanisterSettingsItem>> canisterAction);

		public abstract void UpdateCanisterItem(CanisterSettingsItem canisterSettingsItem, int dispenserNum, Action<int, string> updateCallback);
	}
}
