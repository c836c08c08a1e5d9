/*
 * Hooks for an interface's settings: selection check, settings display and clock setting.
 */
using System;

namespace CanComm {
	public interface ICanInterfaceSettings {

		bool OnSelect();

    void ShowSettings();

		void SetCurrentTime(DateTime time);
	}
}
