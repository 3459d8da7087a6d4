using System;
using System.ComponentModel;
using System.Reflection;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Annotations;
using System.Windows.Annotations.Component;
using System.Windows.Annotations.Storage;

using MS.Internal;

namespace MS.Internal.Annotations.Component
{
    /// <summary>
    /// This class bridges StickyNoteBubble and StickyNoteControl by using Reflection
    /// </summary>
    internal static class SNBCoordinator
    {
        #region Members

        // Cordinator instance
        static readonly object s_coordinator;
        // The field to access Singleton instance
        static readonly FieldInfo s_fieldCoordinator;
        // The method to create new StickyNote
        static readonly MethodInfo s_methodCreateNewSticky;
        // The CreateNewStoreNoteArgs
        static readonly Type s_typeCreateNewStickyNoteArgs;

        // Properties for s_typeCreateNewSickyNote
        static PropertyInfo s_propertyText;
        static PropertyInfo s_propertyBackground;
        static PropertyInfo s_propertyBase64Ink;
        static PropertyInfo s_propertyCreationTime;
        static PropertyInfo s_propertyCaption;
        static PropertyInfo s_propertyColor;
        static PropertyInfo s_propertyWidth;
        static PropertyInfo s_propertyHeight;

        // Whether if the coordinator is found or not
        static bool s_isCoordinatorFound;

        #endregion
        #region Constructors
        /// <summary>
        /// Loads the desktop sticky-note coordinator by reflection once per process; any failure
        /// leaves s_isCoordinatorFound false and CreateNewSticky then does nothing.
        /// </summary>
        static SNBCoordinator()
        {
            s_coordinator = null;
            s_fieldCoordinator = null;
            s_methodCreateNewSticky = null;
            s_typeCreateNewStickyNoteArgs = null;
            s_propertyText = null;
            s_propertyBackground = null;
            s_propertyBase64Ink = null;
            s_propertyCreationTime = null;
            s_propertyCaption = null;
            s_propertyColor = null;
            s_propertyWidth = null;
            s_propertyHeight = null;
            s_isCoordinatorFound = false;
            Type typeCoordinator = null;

            // Get Coordinator instance by relection using above fields and methods.
            // If any of following errors occur, it means StickyNoteCoordinator doesn't 
            // reside in the same directory as PresentationFramework
            // 1. Assembly has no type of StickyNoteCoordinator
            // 2. StickyNoteCoordinator has no static field named Coordinator
            // 3. StickyNoteCoordinator has no instance method named CreateNewStickyNote,
            // which has a signature of "void CreateNewStickyNote(CreateNewStickyNoteArgs)"
            // 4. CreateNewStickyNoteArgs is not public
            // 5. CreateNewStickyNoteArgs has no public property name Text<string>
            // 6. CreateNewStickyNoteArgs has no public property name Background<ImageData>
            // 7. CreateNewStickyNoteArgs has no public property name Base64Ink<string>
            // 8. CreateNewStickyNoteArgs has no public property name CreationTime<DateTime>
            // 9. CreateNewStickyNoteArgs has no public property name Caption<string>
            // 10. CreateNewStickyNoteArgs has no public property name Width<int>
            // 11. CreateNewStickyNoteArgs has no public property name Height<int>
            // 12. CreateNewStickyNoteArgs has no public property name Color<Color>
            try
            {
                Assembly assembly;
                string qualifiedName = "StickyNoteCoordinator, Version=6.0.4074.0, Culture=neutral, PublicKeyToken=365143bb27e7ac8b";
                assembly = Assembly.Load(qualifiedName);
                typeCoordinator = assembly.GetType(
                    "Microsoft.StickyNotes.StickyNoteCoordinator");
                s_typeCreateNewStickyNoteArgs = assembly.GetType(
                    "Microsoft.StickyNotes.CreateNewStickyNoteArgs");

                s_fieldCoordinator = typeCoordinator.GetField("Coordinator");
                s_methodCreateNewSticky = typeCoordinator.GetMethod(
                    "CreateNewStickyNote", new Type[] { s_typeCreateNewStickyNoteArgs });
                // Coordinator is a static field, so the target passed to GetValue is not used.
                s_coordinator = s_fieldCoordinator.GetValue(typeCoordinator);
                s_isCoordinatorFound = true;
            }
            catch(Exception)
            {
                s_isCoordinatorFound = false;
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Return if the StickyNoteCoordinator is avaliable or not
        /// </summary>

        internal static bool IsCoordinatoreAvaliable()
        {
            return s_isCoordinatorFound;
        }

        /// <summary>
        /// Create new StickyNote using underling StickyNoteCoordinator API
        /// </summary>
        /// <param name="data"> StickyNoteBubble's data</param>
        internal static bool CreateNewSticky(SNBData data)
        {
            bool isOperationSucceed = false;

            // Only if Coodinator is avaliable, we will call its method to create
            // new Sticky
            if( s_isCoordinatorFound )
            {
                try 
                {
                    // If CreateNewStickyNoteArgs' construction is succeeded, we need to
                    // verify that StickyNoteCoordinator's definition hasn't been changed.
                    object createArg = Activator.CreateInstance(
                        s_typeCreateNewStickyNoteArgs);

                    // Set CreateNewStickyNoteArgs' fields
                    // Text
                    if( data.Data.Text.Xaml.Length != 0 )
                    {
                        // Property lookups are cached in static fields after the first success, so
                        // later notes skip reflection.
                        if( s_propertyText == null )
                        {
                            s_propertyText = s_typeCreateNewStickyNoteArgs.GetProperty(
                                "Text", typeof(string));
                            // Give up if the instance's definition has been
                            // changed so that it can't fit coordinator anymore.
                            if( s_propertyText == null )
                            {
                                s_isCoordinatorFound = false;
                                return false;
                            }
                        }
                        s_propertyText.SetValue(createArg,data.Data.Text.Xaml, null);
                    }
            
                    // Background image
                    if( data.Data.Snippet.Image != null )
                    {
                        if( s_propertyBackground == null )
                        {
                            s_propertyBackground = s_typeCreateNewStickyNoteArgs.GetProperty(
                                "Background", typeof(ImageData));
                            // Give up if the instance's definition has been
                            // changed so that it can't fit coordinator anymore.
                            if( s_propertyBackground == null )
                            {
                                s_isCoordinatorFound = false;
                                return false;
                            }
                        }
                        // A copy of the image is passed.
                        s_propertyBackground.SetValue(createArg,data.Data.Snippet.Image.Copy(), null);
                    }
            
                    // Base64Ink
                    if( data.Data.Ink.Length != 0 )
                    {
                        if( s_propertyBase64Ink == null )
                        {
                            s_propertyBase64Ink = s_typeCreateNewStickyNoteArgs.GetProperty(
                                "Base64Ink", typeof(string));
                            // Give up if the instance's definition has been
                            // changed so that it can't fit coordinator anymore.
                            if( s_propertyBase64Ink == null )
                            {
                                s_isCoordinatorFound = false;
                                return false;
                            }
                        }
                        s_propertyBase64Ink.SetValue(createArg,data.Data.Ink, null);
                    }
            
                    // CreationTime
                    if( data.MetaData.CreationTimeUtc != null )
                    {
                        if( s_propertyCreationTime == null )
                        {
                            s_propertyCreationTime = s_typeCreateNewStickyNoteArgs.GetProperty(
                                "CreationTime", typeof(DateTime));
                            // Give up if the instance's definition has been
                            // changed so that it can't fit coordinator anymore.
                            if( s_propertyCreationTime == null )
                            {
                                s_isCoordinatorFound = false;
                                return false;
                            }
                        }
                        s_propertyCreationTime.SetValue(createArg, 
                            (DateTime)data.MetaData.CreationTimeUtc, null);
                    }
                            
                    // Caption
                    if( data.MetaData.Caption != null && data.MetaData.Caption.Length != 0 )
                    {
                        if( s_propertyCaption == null )
                        {
                            s_propertyCaption = s_typeCreateNewStickyNoteArgs.GetProperty(
                                "Caption", typeof(string));
                            // Give up if the instance's definition has been
                            // changed so that it can't fit coordinator anymore.
                            if( s_propertyCaption == null )
                            {
                                s_isCoordinatorFound = false;
                                return false;
                            }
                        }
                        s_propertyCaption.SetValue(createArg, data.MetaData.Caption, null);
                    }
            
                    //width & hight
                    if(data.MetaData.Size != null)
                    {
                        // Width and Height are looked up together; both must exist or the
                        // coordinator is disabled.
                        if(s_propertyWidth == null)
                        {
                            s_propertyWidth = s_typeCreateNewStickyNoteArgs.GetProperty("Width", typeof(int));
                            s_propertyHeight = s_typeCreateNewStickyNoteArgs.GetProperty("Height", typeof(int));
                            // Give up if the instance's definition has been
                            // changed so that it can't fit coordinator anymore.
                            if( s_propertyWidth == null || s_propertyHeight == null )
                            {
                                s_isCoordinatorFound = false;
                                return false;
                            }
                        }
                        Size size=(Size)data.MetaData.Size;
                        // Sizes are truncated to whole units, e.g. 306.7 becomes 306.
                        s_propertyWidth.SetValue(createArg, (int)size.Width,null);
                        s_propertyHeight.SetValue(createArg, (int)size.Height,null);
                    }

                    // Color
                    if( s_propertyColor == null )
                    {
                        s_propertyColor = s_typeCreateNewStickyNoteArgs.GetProperty(
                            "Color", typeof(Color));
                        // Give up if the instance's definition has been
                        // changed so that it can't fit coordinator anymore.
                        if( s_propertyColor == null )
                        {
                            s_isCoordinatorFound = false;
                            return false;
                        }
                    }
                    s_propertyColor.SetValue(createArg, data.MetaData.Color, null);

                    // Call method CreateNewStickyNote of StickeyNoteCoordinator instance
                    s_methodCreateNewSticky.Invoke(s_coordinator, new object[] {createArg});
                    isOperationSucceed = true;
                }
                // Catch any exception and continue without triggering anything
                catch(Exception)
                {
                }
            }

            // If exception happens, set s_isCoordinatorFound as false
            if(!isOperationSucceed)
            {
                s_isCoordinatorFound = false;
            }

            return isOperationSucceed;
        }

        #endregion

    }
}
