/*
 * Overlays an HTML iframe on the Silverlight plugin so that web content can appear over this
 * control's area of the browser page. Setting HostVisible to true builds an absolutely positioned
 * div holding the iframe in the page body and sizes it to the control; setting it to false removes
 * the div. Position is kept in step two ways: SizeChanged and LayoutUpdated recompute it at once,
 * and a 100 ms timer, running while the control is loaded, polls the plugin's page position and
 * moves the div only when that position changes. The plugin's page position comes from a
 * JavaScript helper evaluated in the host window, and the control's offset inside the root visual
 * is added to it. InvokeScript, setHtmlString and getFrameWindow reach into the iframe by its
 * generated id.
 */
namespace Garteria
{
	using System;
	using System.Windows;
	using System.Windows.Ink;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using System.Windows.Threading;
	using System.Windows.Controls;
	using System.Windows.Browser;
	using System.ComponentModel;
	using System.Globalization;
	using System.IO.IsolatedStorage;
	
	using Microsoft.SilverlightMediaFramework.Plugins;
	using Microsoft.SilverlightMediaFramework.Plugins.Metadata;

	public partial class WSHtmlHost : Control
	{
		/// <summary>
		/// Attached to the iframe's load event only when createElements builds the iframe, so
		/// handlers must be added before HostVisible turns true to take effect.
		/// </summary>
		public event EventHandler<HtmlEventArgs> OnLoad;
		/// <summary>
		/// Returns the iframe's window by evaluating its contentWindow through the page; the iframe
		/// must exist, so HostVisible must be true. Returns null when the result is not a window.
		/// </summary>
		public HtmlWindow getFrameWindow()
		{
			string script = string.Format("document.getElementById('{0}').contentWindow", _iframe.Id);
			return HtmlPage.Window.Eval(script) as HtmlWindow; 
		}

		/// <summary>
		/// Polls the plugin's page position; it is started in OnLoaded and stopped in OnUnloaded.
		/// </summary>
		DispatcherTimer timer = new DispatcherTimer();

		public WSHtmlHost()
		{
			// Out of browser, no handlers are wired, so the timer never starts and nothing
			// repositions.
			if (Application.Current.IsRunningOutOfBrowser)
			{
				return;
			}

			this.Loaded += new RoutedEventHandler(OnLoaded);
			this.Unloaded += new RoutedEventHandler(OnUnloaded);
			this.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
			this.LayoutUpdated += new EventHandler(OnLayoutUpdated);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (DesignerProperties.GetIsInDesignMode(this))
				return;

			// getPluginAbsolutePos looks the plugin element up by id, so one is assigned if the
			// host page gave none.
			if (HtmlPage.Plugin.Id == "")
			{
				HtmlPage.Plugin.Id = Guid.NewGuid().ToString(); 
			}

			timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
			// OnUnloaded removes this handler, so each load adds it once rather than stacking
			// copies.
			timer.Tick += new EventHandler(timer_Tick);
			timer.Start();
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// The poll stops while the control is out of the tree; OnLoaded attaches the handler
			// and starts it again.
			timer.Stop();
			timer.Tick -= new EventHandler(timer_Tick);
		}

		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (DesignerProperties.GetIsInDesignMode(this))
				return;

			repositioning();
		}

		/// <summary>
		/// LayoutUpdated fires often; repositioning returns at once while no div exists, so this
		/// does nothing while the host is hidden.
		/// </summary>
		private void OnLayoutUpdated(object sender, EventArgs e)
		{
			if (DesignerProperties.GetIsInDesignMode(this))
				return;

			repositioning();
		}

		private void createElements()
		{
			// The outer div starts at 0,0 with zero size and stays invisible until repositioning
			// gives it the control's rectangle; the iframe fills it at 100%.
			if (_div == null)
			{
				HtmlDocument doc = HtmlPage.Document;
				_div = doc.CreateElement("div");
				_div.Id = Guid.NewGuid().ToString();
				_div.SetStyleAttribute("position", "absolute");
				_div.SetStyleAttribute("height", "0px");
				_div.SetStyleAttribute("width", "0px");
				_div.SetStyleAttribute("left", "0px");
				_div.SetStyleAttribute("top", "0px");

				_iframe = doc.CreateElement("iframe");
				_iframe.Id = Guid.NewGuid().ToString();
				_iframe.SetStyleAttribute("position", "absolute");
				_iframe.SetStyleAttribute("width", "100%");
				_iframe.SetStyleAttribute("height", "100%");
				_iframe.SetStyleAttribute("border", "0px");
				_iframe.SetStyleAttribute("background-color", "#FFFFFF");
				if (OnLoad != null)
				{
					_iframe.AttachEvent("load", OnLoad);
				}
				if (_navigationUrl != null)
				{
					_iframe.SetAttribute("src", _navigationUrl);
				}

				_div.AppendChild(_iframe);

				// The div is appended to the page body, outside the plugin, so its left and top
				// are page coordinates built from the plugin's own position.
				doc.Body.AppendChild(_div);
			}

		}

		private void destroyElements()
		{
			// Removing the div also removes the iframe; both references are cleared so
			// createElements builds fresh elements, with fresh ids, next time.
			if (_div != null)
			{
				HtmlDocument doc = HtmlPage.Document;
				doc.Body.RemoveChild(_div);
				_div = null;
				_iframe = null;
			}
		}

		bool _visible = false;
		public bool HostVisible
		{
			get
			{
				return _visible;
			}
			set
			{
				// Repeated values are ignored, so setting true twice never builds a second div.
				if (_visible == value)
				{
					return;
				}

				_visible = value;
				if (value)
				{
					createElements();
					repositioning();
				}
				else
				{
					destroyElements();
				}
			}
		}

		private HtmlElement _div = null;
		private HtmlElement _iframe = null;
		/// <summary>
		/// Last plugin position used; starting at -1,-1 makes any real position count as a change.
		/// </summary>
		private Point _last_pt_parent = new Point(-1, -1);
		private void setDivPos(Point pt_parent)
		{
			if (_div == null || !HtmlPage.IsEnabled)
			{
				return;
			}

			_last_pt_parent = pt_parent;
			Size size = base.RenderSize;
			// Fallback: a zero-size rectangle at the plugin's corner, used when the control has no
			// size or is not Visible, which collapses the overlay.
			Rect rect = new Rect(pt_parent, new Size(0, 0));

			// Validate the size and visibility
			if (size.Width > 0 && size.Height > 0 && this.Visibility == Visibility.Visible)
			{
				Point point = new Point(0, 0);
				// The control's offset inside the root visual plus the plugin's page position
				// gives page coordinates: a plugin at 100,50 and a control at 20,30 put the div at
				// 120,80 with the control's render size.
				point = base.TransformToVisual(Application.Current.RootVisual).Transform(point);
				point.X += pt_parent.X;
				point.Y += pt_parent.Y;

				rect = new Rect(point, size);
			}

			// Invariant culture keeps the decimal point a dot, so a value such as 12.5 is not
			// written as 12,5px in other locales.
			_div.SetStyleAttribute("left", rect.X.ToString(CultureInfo.InvariantCulture) + "px");
			_div.SetStyleAttribute("top", rect.Y.ToString(CultureInfo.InvariantCulture) + "px");
			_div.SetStyleAttribute("width", rect.Width.ToString(CultureInfo.InvariantCulture) + "px");
			_div.SetStyleAttribute("height", rect.Height.ToString(CultureInfo.InvariantCulture) + "px");
		}

		private void repositioning()
		{
			if (_div == null || !HtmlPage.IsEnabled)
			{
				return;
			}

			Point pt_parent = getPluginAbsolutePos();
			setDivPos(pt_parent);
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			if (_div == null || !HtmlPage.IsEnabled)
			{
				return;
			}

			Point pt_parent = getPluginAbsolutePos();
			// Moves the div only when the plugin's page position has changed since the last
			// placement, which catches page moves that the layout events need not report.
			if (pt_parent != _last_pt_parent)
			{
				setDivPos(pt_parent);
			}
		}

		/// <summary>
		/// Builds "funcName(args)" and evaluates it on the iframe's window. funcName is inserted
		/// verbatim. String arguments are quoted and escaped; bools and null become script literals;
		/// other values use their invariant-culture text. Any failure returns null.
		/// </summary>
		public object InvokeScript(string funcName, object[] parametervalues)
		{
			object result = null;

			try
			{
				string str_params = null;
				// A null array yields funcName() with no arguments; for example, play with 'a',
				// true, null and 2.5 becomes play('a',true,null,2.5).
				if (parametervalues != null)
				{
					foreach (object _val in parametervalues)
					{
						if (!string.IsNullOrEmpty(str_params))
						{
							str_params += ",";
						}

						if (_val is string)
						{
							str_params += "'" + getJSEscapeString(_val.ToString()) + "'";
						}
						else if (_val is bool)
						{
							str_params += (bool)_val ? "true" : "false";
						}
						else if (_val == null)
						{
							str_params += "null";
						}
						else
						{
							str_params += Convert.ToString(_val, CultureInfo.InvariantCulture);
						}
					}
				}
				string strCall = funcName + "(" + str_params + ")";

				// The script-side try turns a JavaScript error into null, and the outer catch
				// turns host-side failures into null, so callers only ever see a value or null.
				string script = "try { " + string.Format("document.getElementById('{0}').contentWindow.{1};", _iframe.Id, strCall) + " } catch (e) { null; }";
				result = HtmlPage.Window.Eval(script);
			}
			catch (Exception)
			{
			}

			return result;
		}

		private string _navigationUrl = null;
		public string NavigationUrl
		{
			get
			{
				return _navigationUrl;
			}
			set
			{
				_navigationUrl = value;
				// Applies to an existing iframe; createElements gives the stored value to a new one.
				if (_iframe != null)
				{
					_iframe.SetAttribute("src", _navigationUrl);
				}
			}
		}

		public void setHtmlString(string str_html)
		{
			// Rewrites the iframe's document with the given HTML; it falls back from contentWindow
			// to contentDocument and uses .document when it got a window. The iframe must exist.
			string str = "var elm=document.getElementById('" + _iframe.Id + "');" + 
				"var doc=(elm.contentWindow||elm.contentDocument);if(doc.document){doc=doc.document;};" +
				"doc.open();doc.write('" + getJSEscapeString(str_html) + "');doc.close()";

			HtmlPage.Window.Eval(str);
		}

		private string getJSEscapeString(string str)
		{
			// Backslashes are doubled first so the escapes added below are not doubled again;
			// quotes and angle brackets become hex escapes, so a'b turns into a\x27b and can sit
			// inside single quotes.
			str = str.Replace(@"\", @"\\");
			str = str.Replace(@"""", @"\x22");
			str = str.Replace(@"'", @"\x27");
			str = str.Replace(@"<", @"\x3c");
			str = str.Replace(@">", @"\x3e");
			str = str.Replace("\r", @"\r");
			str = str.Replace("\n", @"\n");
			return str;
		}

		/// <summary>
		/// Script defining browser-detection flags and getElementAbsolutePos, which walks the
		/// offsetParent chain summing offsets, adding border widths and subtracting scroll offsets
		/// in browser-specific cases, and returns an object with x and y.
		/// </summary>
		string str_getElementAbsolutePos = @"
function __getIEVersion() {
    var rv = -1; // Return value assumes failure.
    if (navigator.appName == 'Microsoft Internet Explorer') {
        var ua = navigator.userAgent;
        var re = new RegExp(""MSIE ([0-9]{1,}[\.0-9]{0,})"");
        if (re.exec(ua) != null)
            rv = parseFloat(RegExp.$1);
    }
    return rv;
}

function __getOperaVersion() {
    var rv = 0; // Default value
    if (window.opera) {
        var sver = window.opera.version();
        rv = parseFloat(sver);
    }
    return rv;
}

var __userAgent = navigator.userAgent;
var __isIE =  navigator.appVersion.match(/MSIE/) != null;
var __IEVersion = __getIEVersion();
var __isIENew = __isIE && __IEVersion >= 8;
var __isIEOld = __isIE && !__isIENew;

var __isFireFox = __userAgent.match(/firefox/i) != null;
var __isFireFoxOld = __isFireFox && ((__userAgent.match(/firefox\/2./i) != null) || (__userAgent.match(/firefox\/1./i) != null));
var __isFireFoxNew = __isFireFox && !__isFireFoxOld;

var __isWebKit =  navigator.appVersion.match(/WebKit/) != null;
var __isChrome =  navigator.appVersion.match(/Chrome/) != null;
var __isOpera =  window.opera != null;
var __operaVersion = __getOperaVersion();
var __isOperaOld = __isOpera && (__operaVersion < 10);

function __parseBorderWidth(width) {
    var res = 0;
    if (typeof(width) == ""string"" && width != null && width != """" ) {
        var p = width.indexOf(""px"");
        if (p >= 0) {
            res = parseInt(width.substring(0, p));
        }
        else {
     		//do not know how to calculate other values (such as 0.5em or 0.1cm) correctly now
    		//so just set the width to 1 pixel
            res = 1; 
        }
    }
    return res;
}


//returns border width for some element
function __getBorderWidth(element) {
	var res = new Object();
	res.left = 0; res.top = 0; res.right = 0; res.bottom = 0;
	if (window.getComputedStyle) {
		//for Firefox
		var elStyle = window.getComputedStyle(element, null);
		res.left = parseInt(elStyle.borderLeftWidth.slice(0, -2));  
		res.top = parseInt(elStyle.borderTopWidth.slice(0, -2));  
		res.right = parseInt(elStyle.borderRightWidth.slice(0, -2));  
		res.bottom = parseInt(elStyle.borderBottomWidth.slice(0, -2));  
	}
	else {
		//for other browsers
		res.left = __parseBorderWidth(element.style.borderLeftWidth);
		res.top = __parseBorderWidth(element.style.borderTopWidth);
		res.right = __parseBorderWidth(element.style.borderRightWidth);
		res.bottom = __parseBorderWidth(element.style.borderBottomWidth);
	}
   
	return res;
}


//returns the absolute position of some element within document
function getElementAbsolutePos(elemID) {
	var element;
	if (typeof(elemID) == ""string"")	{
		element = document.getElementById(elemID);
	}
	else {
		element = elemID;
	}

	var res = new Object();
	res.x = 0; res.y = 0;
	if (element !== null) {
    	res.x = element.offsetLeft;

		var offsetParent = element.offsetParent;
		var offsetParentTagName = offsetParent != null ? offsetParent.tagName.toLowerCase() : """";

        if (__isIENew  && offsetParentTagName == 'td') {
		    res.y = element.scrollTop;
		}
		else {
		    res.y = element.offsetTop;
		}
    	
		var parentNode = element.parentNode;
		var borderWidth = null;

		while (offsetParent != null) {
			res.x += offsetParent.offsetLeft;
			res.y += offsetParent.offsetTop;
			
			var parentTagName = offsetParent.tagName.toLowerCase();	

			if ((__isIEOld && parentTagName != ""table"") || (__isFireFoxNew && parentTagName == ""td"")  || __isChrome) {		    
				borderWidth = __getBorderWidth(offsetParent);
				res.x += borderWidth.left;
				res.y += borderWidth.top;
			}
		    
			if (offsetParent != document.body && offsetParent != document.documentElement) {
				res.x -= offsetParent.scrollLeft;
				res.y -= offsetParent.scrollTop;
			}


			//next lines are necessary to fix the problem with offsetParent
   			if (!__isIE && !__isOperaOld || __isIENew) {
    			while (offsetParent != parentNode && parentNode !== null) {
					res.x -= parentNode.scrollLeft;
					res.y -= parentNode.scrollTop;
					if (__isFireFoxOld || __isWebKit) {
						borderWidth = __getBorderWidth(parentNode);
						res.x += borderWidth.left;
						res.y += borderWidth.top;
					}
    				parentNode = parentNode.parentNode;
    			}    
			}

   			parentNode = offsetParent.parentNode;
    		offsetParent = offsetParent.offsetParent;
		}
	}
    return res;
}
";

		private Point getPluginAbsolutePos()
		{
			string str_call = "getElementAbsolutePos(\"" + HtmlPage.Plugin.Id + "\");";
			// The definitions are evaluated together with the call each time, and Eval returns the
			// value of the final call, which is the position object.
			string str = str_getElementAbsolutePos + str_call;
			ScriptObject obj = HtmlPage.Window.Eval(str) as ScriptObject;
			if (obj != null)
			{
				object posx = obj.GetProperty("x");
				object posy = obj.GetProperty("y");
				// Anything other than two numeric values, or no object at all, falls back to 0,0.
				if (posx is double && posy is double)
				{
					return new Point((double)posx, (double)posy);
				}
			}
			return new Point(0, 0);
		}
	}
}
