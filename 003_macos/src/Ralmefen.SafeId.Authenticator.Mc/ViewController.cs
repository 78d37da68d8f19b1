/*
 * A storyboard-registered view controller that only passes view loading and its represented object
 * through to the base class, adding no behavior.
 */
using System;

using Foundation;
using AppKit;

namespace Ralmefen.SafeId.Authenticator.Mc
{
	[Register("ViewController")]
	public class ViewController : NSViewController
	{
		public ViewController (IntPtr handle) : base (handle)
		{
		}

		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
		}

		public override NSObject RepresentedObject {
			get {
				return base.RepresentedObject;
			}
			set {
				base.RepresentedObject = value;
			}
		}

	    void ReleaseDesignerOutlets()
		{
		}
	}
}
