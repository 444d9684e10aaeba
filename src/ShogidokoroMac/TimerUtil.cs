/*
 * Wraps NSTimer so each timer lives in one variable that the caller owns and passes by reference.
 * Start first stops the old timer, then schedules a one-shot or repeating timer.
 */
using System;
using AppKit;
using Foundation;

namespace ShogidokoroMac {
	static class TimerUtil {
		public static void Start(ref NSTimer timer, bool repeat, double interval, Action<NSTimer> action) {
			Stop(ref timer);
			if (repeat) {
				timer = NSTimer.CreateRepeatingScheduledTimer(interval, action);
			} else {
				timer = NSTimer.CreateScheduledTimer(interval, action);
			}
			// Also adding the timer in common modes lets it fire while menus are open or the
			// window is being resized, not only in the default mode.
			NSRunLoop.Current.AddTimer(timer, NSRunLoopMode.Common);
		}

		public static void Stop(ref NSTimer timer) {
			// The variable is set to null only when a valid timer is stopped. A timer that has
			// already finished stays in the variable, and IsValid reports it as false.
			if (timer != null && timer.IsValid) {
				timer.Invalidate();
				timer = null;
			}
		}

		public static bool IsValid(NSTimer timer) {
			return (timer != null && timer.IsValid);
		}
	}
}
