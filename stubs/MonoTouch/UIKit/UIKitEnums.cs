// Stands in for the iOS toolkit: UIKit enums the design server names or reads from storyboard values.
using System;

namespace MonoTouch.UIKit
{
	public enum UIControlState { Normal = 0, Highlighted = 1, Disabled = 2, Selected = 4 }
	public enum UIControlContentHorizontalAlignment { Center, Left, Right, Fill }
	public enum UIControlContentVerticalAlignment { Center, Top, Bottom, Fill }
	public enum UIButtonType { Custom, RoundedRect, DetailDisclosure, InfoLight, InfoDark, ContactAdd, System = RoundedRect }
	public enum UITextAlignment { Left, Center, Right, Justified, Natural }
	public enum UILineBreakMode { WordWrap, CharacterWrap, Clip, TruncateHead, TruncateTail, TruncateMiddle }
	public enum UITextAutocapitalizationType { None, Words, Sentences, AllCharacters }
	public enum UITextBorderStyle { None, Line, Bezel, RoundedRect }
	public enum UIKeyboardType { Default, AsciiCapable, NumbersAndPunctuation, Url, NumberPad, PhonePad, NamePhonePad, EmailAddress, DecimalPad, Twitter, Alphabet = AsciiCapable }
	[Flags]
	public enum UIDataDetectorType { None = 0, PhoneNumber = 1, Link = 2, Address = 4, CalendarEvent = 8 }
	public enum UIActivityIndicatorViewStyle { WhiteLarge, White, Gray }
	public enum UIProgressViewStyle { Default, Bar }
	public enum UISegmentedControlStyle { Plain, Bordered, Bar, Bezeled }
	public enum UIDatePickerMode { Time, Date, DateAndTime, CountDownTimer }
	public enum UITableViewStyle { Plain, Grouped }
	public enum UITableViewCellStyle { Default, Value1, Value2, Subtitle }
	public enum UITableViewCellSeparatorStyle { None, SingleLine, SingleLineEtched }
	public enum UITableViewCellAccessory { None, DisclosureIndicator, DetailDisclosureButton, Checkmark, DetailButton }
	public enum UIBarStyle { Default = 0, Black = 1, BlackOpaque = 1, BlackTranslucent = 2 }
	public enum UIBarButtonItemStyle { Plain, Bordered, Done }
	public enum UIBarButtonSystemItem { Done, Cancel, Edit, Save, Add, FlexibleSpace, FixedSpace, Compose, Reply, Action, Organize, Bookmarks, Search, Refresh, Stop, Camera, Trash, Play, Pause, Rewind, FastForward, Undo, Redo, PageCurl }
	public enum UITabBarSystemItem { More, Favorites, Featured, TopRated, Recents, Contacts, History, Bookmarks, Search, Downloads, MostRecent, MostViewed }
	public enum UIDeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum UIInterfaceOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeRight = 3, LandscapeLeft = 4 }
	public enum UIPageViewControllerTransitionStyle { PageCurl, Scroll }
	public enum UIPageViewControllerNavigationOrientation { Horizontal, Vertical }
	public enum UIPageViewControllerSpineLocation { None, Min, Mid, Max }
	public enum UIPageViewControllerNavigationDirection { Forward, Reverse }
	public enum UICollectionViewScrollDirection { Vertical, Horizontal }
	public enum UICollectionElementKindSection { Header, Footer }
	public enum NSLayoutAttribute { NoAttribute, Left, Right, Top, Bottom, Leading, Trailing, Width, Height, CenterX, CenterY, Baseline }
	public enum NSLayoutRelation { LessThanOrEqual = -1, Equal = 0, GreaterThanOrEqual = 1 }
}
