/*
 * Sets up a designer session. The constructor gathers environment data (iOS version, Xcode data
 * files, fonts, locales and default colors) into a DesignSession. Later calls feed the session
 * custom control assemblies, posted images and XML to render. The font, locale and data pack
 * tables live in static caches, so every controller in the process shares what the first one
 * built. LoadAssemblies fills the CustomClassManager and ImageResourceManager that LoadXml relies
 * on, and LoadXml makes this session's image manager current before parsing, so the swizzled
 * UIImage loaders find its images.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

using MonoTouch.UIKit;
using MonoTouch.Foundation;
using MonoTouch.ObjCRuntime;

namespace MonoTouch.Design.Server {
    public class SessionController {
            /// <summary>
            /// Maps an assembly's full display name to a .dll path under MonoTouchAssemblyRoot; the
            /// static constructor fills it once, and the process-wide AssemblyResolve handler reads
            /// it.
            /// </summary>
            static Dictionary<string, string> gacAssemblyPaths;
            
            /// <summary>
            /// Gets the Xcode developer root.
            /// </summary>
            /// <value>
            /// For a typical Xcode 4.3 installation, this is an absolute path like:
            /// "/Applications/Xcode.app/Contents/Developer"
            /// </value>
            public static string XcodeDeveloperRoot {
                // Reads XCODE_APP_ROOT on every call and appends Contents/Developer; with the
                // variable unset this yields /Applications/Xcode.app/Contents/Developer and logs a
                // warning each time.
                get {
                    var xcode_app_root = Environment.GetEnvironmentVariable ("XCODE_APP_ROOT");
                    if (String.IsNullOrEmpty (xcode_app_root)) {
                        xcode_app_root = "/Applications/Xcode.app";
                        LoggingService.LogWarning ("Environment variable 'XCODE_APP_ROOT' was not set, defaulting to {0}", xcode_app_root);
                    }
                    return Path.Combine (xcode_app_root, "Contents", "Developer");
                }
            }

            /// <summary>
            /// Gets the MonoTouch assembly root.
            /// </summary>
            /// <value>
            /// For a typical MonoTouch 5.2 installation, this is an absolute path like:
            /// "/Developer/MonoTouch/usr/lib/mono/2.1"
            /// </value>
            public static string MonoTouchAssemblyRoot {
                // Unlike XcodeDeveloperRoot, this returns the variable's value as it is, with
                // nothing appended; a warning is logged on every call while the variable is unset.
                get {
                    var assembly_root = Environment.GetEnvironmentVariable ("MONOTOUCH_ASSEMBLY_ROOT");
                    if (String.IsNullOrEmpty (assembly_root)) {
                        assembly_root = "/Developer/MonoTouch/usr/lib/mono/2.1";
                        LoggingService.LogWarning ("Environment variable 'MONOTOUCH_ASSEMBLY_ROOT' was not set, defaulting to {0}", assembly_root);
                    }
                    return assembly_root;
                }
            }
            
            static SessionController ()
            {
                try {
                    gacAssemblyPaths = new Dictionary<string, string> ();
                    // Scans every .dll under the root, recursively. When two files share a full
                    // name, the first one enumerated keeps the entry. Any exception, including one
                    // from a single file, ends the scan and is logged, and the entries added so
                    // far stay usable.
                    foreach (var assembly_path in Directory.EnumerateFiles (MonoTouchAssemblyRoot, "*.dll", SearchOption.AllDirectories)) {
                        var assembly_name = AssemblyName.GetAssemblyName (assembly_path).FullName;
                        if (!gacAssemblyPaths.ContainsKey (assembly_name))
                            gacAssemblyPaths.Add (assembly_name, assembly_path);
                    }
                } catch (Exception ex) {
                    LoggingService.LogError ("Couldn't enumerate GAC assemblies: ", ex);
                }
                // Registered once per process, even when the scan failed. It matches only when the
                // requested name equals a stored full name exactly, and otherwise returns null so
                // resolution carries on or fails as usual.
                AppDomain.CurrentDomain.AssemblyResolve += (s, e) => {
                    string assemblyPath;
                    if (!gacAssemblyPaths.TryGetValue (e.Name, out assemblyPath))
                        return null;
                    
                    return Assembly.LoadFile (assemblyPath);
                };
            }

            public CustomClassManager CustomClassManager {
                get;
                private set;
            }

            public DesignSession Session {
                get;
                private set;
            }

            public ImageResourceManager ImageResources {
                get;
                private set;
            }
            
            public ParseContext RootContext {
                get;
                private set;
            }
            
            public SessionController (string id)
            {
                Version iosVersion;
                var session = new DesignSession (id);
                // Version.TryParse needs at least a major and a minor part: "7.0.3" parses, while
                // a bare "7" fails and leaves IosVersion null.
                session.IosVersion = Version.TryParse (UIDevice.CurrentDevice.SystemVersion, out iosVersion) ? iosVersion : null;
                // This lookup and the two after it are built by the first session and reused from
                // static caches afterwards.
                session.DataPack = FetchExtraDataPack (DataPack.IosDesignerData);
                session.FontLibrary = GetFontLibrary ();
                session.LocaleRegistry = GetLocaleRegistry ();
                session.DefaultPredefinedColors = GetDefaultPredefinedColors ();
                // Dynamic assemblies, and those with no file location such as ones loaded from
                // bytes, are left out.
                session.LoadedAssemblies = AppDomain.CurrentDomain.GetAssemblies ().Where (a => !a.IsDynamic).Select (a => Path.GetFileName(a.Location)).Where (a => !string.IsNullOrEmpty (a)).ToArray ();
                this.Session = session;
                
                // Each controller gets its own ImageResourceManager with its own name-to-image
                // tables; the swizzled UIImage loaders consult only the one that LoadXml last made
                // current.
                ImageResources = new ImageResourceManager ();
                CustomClassManager = new CustomClassManager ();
            }

            // This method can only be called on the server
            //
            public void LoadAssemblies (AssemblyResource[] resources)
            {
                NativeExtensions.SafeInvokeOnMainThread (delegate {
                    // A lookup rather than a dictionary, so several resources may share a name;
                    // the resolver tries them in order until one loads.
                    var nameMap = resources.ToLookup (a => a.Name);
                    ResolveEventHandler assemblyResolver = (s, e) => {
                        // Indexing a lookup with an absent key yields an empty sequence, so
                        // unknown names fall through to the warning and return null.
                        foreach (var res in nameMap[e.Name]) {
                            LoggingService.LogInfo ("  - Found a candidate to satisfy dependency `{0}'", e.Name);
                            try {
                                return Assembly.Load (res.Content, res.Symbols);
                            } catch (Exception ex) {
                                LoggingService.LogInfo ("  - That candidate failed to load: {0}", ex);
                            }
                        }
                        
                        LoggingService.LogWarning ("  - Could not resolve dependency `{0}'", e.Name);
                        return null;
                    };
                    
                    // The resolver is attached only while this batch loads, so an uploaded
                    // assembly's references to other uploaded assemblies are satisfied from their
                    // bytes; it is detached at the end, after every resource has been tried.
                    AppDomain.CurrentDomain.AssemblyResolve += assemblyResolver;
                    
                    foreach (var res in resources) {
                        // Each assembly loads inside its own try, so a failure is logged and the
                        // rest still load. If GetTypes throws, none of that assembly's types are
                        // added and its images are not registered.
                        try {
                            LoggingService.LogInfo ("Loading custom control assembly `{0}' ...", res.Name);
                            var asm = Assembly.Load (res.Content, res.Symbols);
                            foreach (var type in asm.GetTypes ())
                                CustomClassManager.Add (type);
                            // Adds each embedded resource whose name carries the content prefix to
                            // this session's image table, under its unescaped name.
                            ImageResources.RegisterAssembly (asm);
                            LoggingService.LogInfo ("Successfully loaded custom control assembly `{0}'", asm.FullName);
                        } catch (Exception e) {
                            LoggingService.LogError ("Could not load custom control assembly `{0}': {1}", res.Name, e);
                        }
                    }

                    AppDomain.CurrentDomain.AssemblyResolve -= assemblyResolver;
                });
            }

            // This method can only be called on the server
            // (well, it kind of can be called on the client, but
            // it will just do nothing because it's in NativeExtensions
            // and that class is omitted from the client sources)
            //
            public object LoadXml (XElement xml, string[] viewsToHide = null)
            {
                // Assigned inside the delegate and returned afterwards; it stays null when parsing
                // yields nothing.
                object obj = null;
                NativeExtensions.SafeInvokeOnMainThread (delegate {
                    UIWindow window;
                    ParseContext context;

                    // The first call builds the root context with a new UIWindow and the shared
                    // ServerParser; later calls reuse it, so RootContext and its storyboard carry
                    // over from one load to the next.
                    if (RootContext == null) {
                        window = new UIWindow ();
                        RootContext = new ParseContext (this, CustomClassManager, xml, null, window) {
                            Parser = ServerParser,
                            IsRoot = true
				};
			}

                    // Every load parses through a fresh child of the root context, which carries
                    // this call's XML and the views to hide.
                    context = new ParseContext (RootContext, xml, null, viewsToHide) {
					IsRoot = true
				};
                    
                    // The window comes from the root context, so every load renders into the window
                    // made on the first.
                    window = (UIWindow)context.Window;
				
                    context.Cache.Clear ();
				
				// HACK: allow the image resource manager to handle reverse lookups
				//       for images and use the right name (main use case what custom
				//       widgets)
				//
				ImageResources.SetCurrent ();
				
                    // SetCurrent above has to run before the parse. The swizzled UIImage loaders
                    // read ImageResourceManager's static current, so images that the parsed
                    // objects load by name come from this session's table, and fall back to the
                    // native method when absent.
                    try {
                        obj = ServerParser.Parse (context);
					
					//
					// Special case re-loaded Scenes so that we can replace them in the storyboard.
					//
					if (context.ModelObject != null) {
						// When parsing produced a model object, that object is returned instead; a
						// Scene also replaces the storyboard's top-level entry with the same id,
						// so a reloaded scene takes its old place.
						obj = context.ModelObject;
						var scene = obj as Scene;
						var storyboard = RootContext.Storyboard;
						if (scene != null && storyboard != null)
							storyboard.ReplaceToplevelById (scene);
					}
				} finally {
					// Runs even when parsing throws, so the shared window is told to resign key
					// status after every load.
					window.ResignKeyWindow ();
				}
			});
			
			return obj;
		}

		/// <summary>
		/// Decodes each posted entry and stores it by resource name. SetImage overwrites, so a
		/// posted image replaces an earlier one or a placeholder from RegisterResource, which only
		/// adds names not yet present; TryGetName can later map the image back to its name.
		/// </summary>
		public void PostImageResource (params ImageResource[] entries)
		{
			NativeExtensions.SafeInvokeOnMainThread (delegate {
				foreach (var img in entries) {
					var data = NSData.FromArray (img.Content);
					// If the bytes cannot be decoded, LoadFromData returns null and the entry is
					// skipped.
					var uiimg = UIImage.LoadFromData (data);
					
					if (uiimg != null)
						ImageResources.SetImage (img.ResourceName, uiimg);
				}
			});
		}
		
		/// <summary>
		/// Built once per process; if reading throws, the field stays null and the next session
		/// tries again.
		/// </summary>
		private static DataPackEntry [] cachedDataPack = null;
		private static DataPackEntry [] FetchExtraDataPack (string [] directories)
		{
			if (cachedDataPack == null) {
                    var baseXcodePath = Environment.GetEnvironmentVariable ("XCODE_APP_ROOT");
                    if (String.IsNullOrEmpty (baseXcodePath)) {
                        baseXcodePath = "/Applications/Xcode.app";
                        LoggingService.LogWarning ("XCODE_APP_ROOT not set. Using default: {0}", baseXcodePath);
                    }
				
				// Each entry is taken relative to the app bundle's Contents folder; with the
				// default root, "X" becomes /Applications/Xcode.app/Contents/X.
				var abspathDirs = Array.ConvertAll (directories, (d) => System.IO.Path.Combine (baseXcodePath, "Contents", d));
			
                    // Files with these extensions, and files with no extension at all
                    // (String.Empty), are left out. The HashSet matches ordinally and
                    // case-sensitively, so ".PNG" is kept.
                    var skippedExtensions = new HashSet<string> (new string [] { ".pdf", ".nib", ".lproj", ".tiff", ".png", ".icns", String.Empty});
                    // Only files directly inside each directory are read, not subdirectories. Each
                    // file's whole content is loaded into memory, and an entry keeps just the file
                    // name, without its directory.
                    cachedDataPack = abspathDirs.SelectMany ((d) => Directory.EnumerateFiles (d).Where ((f) => !skippedExtensions.Contains(Path.GetExtension (f)))).Select ((f) => {
					var entry = new DataPackEntry ();
					entry.Filename = Path.GetFileName (f);
					entry.Content = File.ReadAllBytes (f);
					return entry;
				}).ToArray ();
			}
			return cachedDataPack;
		}
		
		private static FontLibrary cachedFonts = null;
		private static FontLibrary GetFontLibrary ()
		{
			// Built once on the main thread from UIFont queries; later sessions get the same
			// instance.
			if (cachedFonts == null) {
				NativeExtensions.SafeInvokeOnMainThread (delegate {
					var sysFontSize = UIFont.SystemFontSize;
					
					// Font:SystemFontOfSize:
					Func<string, UIFont, FontLibrary.SystemFontInfo> toSysInfo = (name, font) => {
						return new FontLibrary.SystemFontInfo {
							Name = name,
							FontFamily = font.FamilyName,
							FontStyle = font.Name
						};
					};
					
					var systemFonts = new FontLibrary.SystemFontInfo [] {
						toSysInfo ("System", UIFont.SystemFontOfSize (sysFontSize)),
						toSysInfo ("System Italic", UIFont.ItalicSystemFontOfSize (sysFontSize)),
						toSysInfo ("System Bold", UIFont.BoldSystemFontOfSize (sysFontSize))
					};
					
					// Font:FamilyNames:
					var allFonts = from family in UIFont.FamilyNames 
															   orderby family
															   select new FontLibrary.FontInfo {
						FontFamily = family,
						AvailableStyles = UIFont.FontNamesForFamilyName (family)
					};

					cachedFonts = new FontLibrary {
						SystemFonts = systemFonts,
						AvailableFonts = allFonts.ToArray (),
						
						DefaultFontSize = UIFont.SystemFontSize,
						SmallDefaultFontSize = UIFont.SmallSystemFontSize,
						ButtonFontSize = UIFont.ButtonFontSize,
						LabelFontSize = UIFont.LabelFontSize,
						
						AvailableTextStyleNames = ServerTypeSystem.UIFontStyles
					};
				});
			}
			
			return cachedFonts;
		}
		
		private static SerializableDictionary<string> cachedLocales;
		private static SerializableDictionary<string> GetLocaleRegistry ()
		{
			// Identifiers are sorted first, so the registry fills in alphabetical order; each
			// value is that identifier's display name in the system locale.
			if (cachedLocales == null) {
				cachedLocales = new SerializableDictionary<string> ();
				var loc_idents = NSLocale.AvailableLocaleIdentifiers;
				Array.Sort (loc_idents);
				foreach (var loc_ident in loc_idents)
					cachedLocales.Add (loc_ident, NSLocale.SystemLocale.GetIdentifierDisplayName (loc_ident));
			}
			return cachedLocales;
		}
		
		/// <summary>
		/// Built anew on every call. The first five entries carry a name string and the last five
		/// pass null with only a label; two of the named entries use fixed RGB values instead of
		/// UIColor properties.
		/// </summary>
		private static PredefinedColor[] GetDefaultPredefinedColors ()
		{
			return new PredefinedColor[] {
				PredefinedColor.New ("darkTextColor",                    "Dark text color",                UIColorConverter.ColorToString (UIColor.DarkTextColor, true)),
				PredefinedColor.New ("groupTableViewBackgroundColor",    "Group TableView Background color", UIColorConverter.ColorToString (UIColor.GroupTableViewBackgroundColor, true)),
				PredefinedColor.New ("lightTextColor",                   "Light text color",               UIColorConverter.ColorToString (UIColor.LightTextColor, true)),
				PredefinedColor.New ("scrollViewTexturedBackgroundColor","Scrollview Textured Background color", UIColorConverter.ColorToString (UIColor.FromRGB (0.43f, 0.44f, 0.47f), false)),
				PredefinedColor.New ("viewFlipsideBackgroundColor",      "View flipside Background color", UIColorConverter.ColorToString (UIColor.FromRGB (0.09f, 0.09f, 0.11f), false)),
				
				PredefinedColor.New (null,                               "Black Color",                   UIColorConverter.ColorToString (UIColor.Black, true)),
				PredefinedColor.New (null,                               "Dark Gray Color",               UIColorConverter.ColorToString (UIColor.DarkGray, true)),
				PredefinedColor.New (null,                               "Light Gray Color",              UIColorConverter.ColorToString (UIColor.LightGray, true)),
				PredefinedColor.New (null,                               "White Color",                   UIColorConverter.ColorToString (UIColor.White, true)),
				PredefinedColor.New (null,                               "Clear Color",                   UIColorConverter.ColorToString (UIColor.Clear, true)),
			};
		}
		
		/// <summary>
		/// One parser instance shared by every controller: it is the root context's Parser and also
		/// the parser each LoadXml call invokes.
		/// </summary>
		static readonly Parser ServerParser = new ServerParser ();
    }
}
