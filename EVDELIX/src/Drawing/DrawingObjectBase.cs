/*
 * Manages the lifetime of a drawable object's resources in two tiers: plain resources, and
 * Direct2D resources tied to a render target. The tiers are found by reflection over fields and
 * properties that carry ResourceAttribute or DxResourceAttribute. GetAllAnnotatedMembers splits
 * resource-marked members into child drawing objects and plain resources, and lists DX-marked
 * members separately. Create calls set up this object first and then recurse into children, and
 * CreateDxResources always ensures the plain tier exists before the DX tier. Dispose releases the
 * DX tier, then, if allowed, releases plain resources, nulls every annotated member, marks the
 * object disposed and calls Free.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

using SharpDX.Direct2D1;

using EVDELIX.Common;
using EVDELIX.Common.ComponentModel;
using EVDELIX.Util.Extensions;

using RenderTarget = SharpDX.Direct2D1.RenderTarget;
using EVDELIX.Util;

namespace EVDELIX.Drawing
{
    public abstract class DrawingObjectBase : ObjectBase, IDrawingObject, IDisposable
    {
        #region Fields

        /// <summary>
        /// Only CreateResources sets this and only ReleaseResources clears it, so repeated create
        /// calls run onCreateResources once per cycle.
        /// </summary>
        private bool resourcesCreated;
        /// <summary>
        /// Set only when onCreateDxResources actually ran with a non-null target, and cleared by
        /// ReleaseDxResources.
        /// </summary>
        private bool dxResourcesCreated;

        /// <summary>
        /// Becomes true only at the end of a full Dispose, and CreateResources resets it to false,
        /// so a disposed object can be brought back to life.
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Defaults to false, so Dispose then only releases the DX tier and returns.
        /// </summary>
        private bool canBeDisposed;
        /// <summary>
        /// Defaults to false, so ReleaseResources returns at once, and a forced CreateResources
        /// cannot rebuild the plain tier.
        /// </summary>
        private bool canBeReleased;

        /// <summary>
        /// Members holding child drawing objects, either directly or inside arrays, generic
        /// collections or dictionaries; all the child walks read this array.
        /// </summary>
        protected MemberInfo[] drawingObjectMembers;
        /// <summary>
        /// Resource-marked members that are not child drawing objects; they are cleared, disposed
        /// and nulled on release.
        /// </summary>
        protected MemberInfo[] resourcesMembers;
        /// <summary>
        /// DX-marked members; ReleaseDxResources disposes, clears and nulls them.
        /// </summary>
        protected MemberInfo[] dxResourcesMembers;

        #endregion

        #region Properties

        [XmlIgnore]
        [Browsable(false)]
        public bool CanBeReleased
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return canBeReleased;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                canBeReleased = value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool CanBeDisposed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return canBeDisposed;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                canBeDisposed = value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public bool IsDisposed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isDisposed;
            }
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Free()
        {
            // With these arrays null, later child walks return empty arrays and the release loops
            // skip, so the object no longer reaches its children or resources.
            this.drawingObjectMembers = null;
            this.resourcesMembers = null;
            this.dxResourcesMembers = null;

            base.Free();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void onCreateResources()
        {
            // should be empty - only to override in derived classes
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void onReleaseResources()
        {
            // should be empty - only to override in derived classes
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void onCreateDxResources(RenderTarget target)
        {
            // should be empty - only to override in derived classes
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void onReleaseDxResources()
        {
            // should be empty - only to override in derived classes
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void onDispose()
        {
            // should be empty - only to override in derived classes
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateResources(bool force = false)
        {
            // If CanBeReleased is false, the release is a no-op and resourcesCreated stays true,
            // so force does not rerun onCreateResources.
            if (force)
            {
                this.ReleaseResources();
            }

            if (!this.resourcesCreated)
            {
                this.onCreateResources();

                this.resourcesCreated = true;

                this.isDisposed = false;
            }

            // Children are visited on every call, even when this object is already created; each
            // child's own flag stops duplicate creation. Force is not passed down, so children are
            // never rebuilt from here.
            IDrawingObject[] drawingObjects = this.GetAllChildrenObjects<IDrawingObject>(this.drawingObjectMembers, typeof(IDrawingObject));

            for (int i = 0; i < drawingObjects.Length; i++)
            {
                IDrawingObject drawingObject = drawingObjects[i];

                if (drawingObject != null)
                {
                    drawingObject.CreateResources(false);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReleaseResources()
        {
            // The whole release is skipped, including the children, when releasing is not allowed.
            if (!this.CanBeReleased)
            {
                return;
            }

            // Children are released before this object's own members, the reverse of the creation
            // order.
            IDrawingObject[] drawingObjects = this.GetAllChildrenObjects<IDrawingObject>(this.drawingObjectMembers, typeof(IDrawingObject));

            for (int i = 0; i < drawingObjects.Length; i++)
            {
                IDrawingObject drawingObject = drawingObjects[i];

                if (drawingObject != null)
                {
                    drawingObject.ReleaseResources();
                }
            }

            MemberInfo[] allMembers = this.resourcesMembers;

            if (allMembers != null)
            {
                for (int i = 0; i < allMembers.Length; i++)
                {
                    MemberInfo member = allMembers[i];

                    if (member == null)
                    {
                        continue;
                    }

                    var value = GetMemberValue(this, member);

                    // Collections are emptied before disposal, so a value that is both a
                    // collection and IDisposable is cleared first and then disposed. Unlike
                    // ReleaseDxResources, IsReadOnly is not checked here.
                    if (value is IDictionary dictionary)
                    {
                        dictionary.Clear();
                    }

                    if (value is IList list)
                    {
                        list.Clear();
                    }

                    if (value is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }

                    // Only reference-typed values are nulled; struct values and null members keep
                    // what they hold.
                    if ((value != null) && value.GetType().IsClass)
                    {
                        SetMemberValue(this, member, null);
                    }
                }
            }

            // The hook runs after the annotated members are already disposed and nulled.
            this.onReleaseResources();

            resourcesCreated = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateDxResources(RenderTarget target, bool force = false)
        {
            if (force)
            {
                // ReleaseDxResources does not check CanBeReleased, so a forced DX rebuild always
                // tears down the old DX resources.
                this.ReleaseDxResources();
            }

            // Called without force every time, so the plain tier is created on demand but never
            // rebuilt by this method.
            CreateResources();

            // With a null target the flag stays false, so a later call with a real target still
            // runs onCreateDxResources.
            if (!this.dxResourcesCreated && target != null)
            {
                this.onCreateDxResources(target);

                this.dxResourcesCreated = true;
            }

            IDrawingObject[] drawingObjects = this.GetAllChildrenObjects<IDrawingObject>(this.drawingObjectMembers, typeof(IDrawingObject));

            for (int i = 0; i < drawingObjects.Length; i++)
            {
                IDrawingObject drawingObject = drawingObjects[i];

                if (drawingObject != null)
                {
                    // Unlike CreateResources, force is passed down, so a forced call rebuilds the
                    // DX tier of the whole subtree.
                    drawingObject.CreateDxResources(target, force);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReleaseDxResources()
        {
            MemberInfo[] allMembers = this.dxResourcesMembers;

            if (allMembers != null)
            {
                for (int i = 0; i < allMembers.Length; i++)
                {
                    MemberInfo member = allMembers[i];

                    if (member == null)
                    {
                        continue;
                    }

                    var value = GetMemberValue(this, member);

                    if (value == null)
                    {
                        continue;
                    }

                    // Here disposal comes before clearing, and read-only collections are disposed
                    // but left unchanged.
                    if (value is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }

                    if ((value is IDictionary dictionary) && !dictionary.IsReadOnly)
                    {
                        dictionary.Clear();
                    }

                    if ((value is IList list) && !list.IsReadOnly)
                    {
                        list.Clear();
                    }

                    // Reached only for non-null values, so every non-null reference-typed DX
                    // member ends up null.
                    if (value.GetType().IsClass)
                    {
                        SetMemberValue(this, member, null);
                    }
                }
            }

            // Children are released after this object's own DX members, the opposite order from
            // ReleaseResources.
            IDrawingObject[] drawingObjects = this.GetAllChildrenObjects<IDrawingObject>(this.drawingObjectMembers, typeof(IDrawingObject));

            for (int i = 0; i < drawingObjects.Length; i++)
            {
                IDrawingObject drawingObject = drawingObjects[i];

                if (drawingObject != null)
                {
                    drawingObject.ReleaseDxResources();
                }
            }

            this.onReleaseDxResources();

            dxResourcesCreated = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // The DX tier is released even when CanBeDisposed is false, so a non-disposable object
            // still loses its DX resources on Dispose.
            if (!this.IsDisposed)
            {
                this.ReleaseDxResources();
            }

            if (!this.CanBeDisposed)
            {
                return;
            }

            // A repeat Dispose on an already disposed object only calls Free again.
            if (this.IsDisposed)
            {
                this.Free();

                return;
            }

            // If CanBeReleased is false this returns without disposing anything, yet the loops
            // below still null every resource member.
            this.ReleaseResources();

            this.onDispose();

            // Each resource member is set to null without checking its type, unlike the release
            // loops.
            MemberInfo[] allMembers = this.resourcesMembers;

            if (allMembers != null)
            {
                for (int i = 0; i < allMembers.Length; i++)
                {
                    MemberInfo member = allMembers[i];

                    if (member != null)
                    {
                        SetMemberValue(this, member, null);
                    }
                }
            }

            // Child members are detached here, not disposed; their release happened through
            // ReleaseResources and ReleaseDxResources above.
            allMembers = this.drawingObjectMembers;

            if (allMembers != null)
            {
                for (int i = 0; i < allMembers.Length; i++)
                {
                    MemberInfo member = allMembers[i];

                    if (member != null)
                    {
                        SetMemberValue(this, member, null);
                    }
                }
            }

            this.isDisposed = true;

            this.Free();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private T[] GetAllChildrenObjects<T>(MemberInfo[] members, Type interfaceType = null) where T : class
        {
            if (members == null || members.Length == 0)
            {
                return new T[0];
            }

            var result = new List<T>();

            for (var m = 0; m < members.Length; m++)
            {
                var member = members[m];

                if (member == null)
                {
                    continue;
                }

                var memberType = GetMemberType(member);

                if (memberType == null)
                {
                    continue;
                }

                var memberValue = GetMemberValue(this, member);

                if (memberValue != null)
                {
                    // The runtime type of the value is tested first, so a container that itself
                    // implements the interface is added whole and its contents are not walked.
                    if (interfaceType == null || interfaceType.IsAssignableFrom(memberValue.GetType()))
                    {
                        result.Add(memberValue as T);
                    }
                    else if (memberType.IsArray)
                    {
                        // The array test uses the member's declared element type, and the cast to
                        // T[] depends on array covariance, e.g. a Shape[] member read as
                        // IDrawingObject[]. Null array elements are added as null, unlike the
                        // collection branches.
                        if (interfaceType == null || interfaceType.IsAssignableFrom(memberType.GetElementType()))
                        {
                            var array = ((T[])memberValue);

                            for (int i = 0; i < array.Length; i++)
                            {
                                result.Add(array[i]);
                            }
                        }
                    }
                    else if (memberValue is IEnumerable)
                    {
                        // Generic arguments come from the runtime type, so a member declared as
                        // IEnumerable holding a List<Shape> yields Shape here.
                        var genArgs = memberValue.GetType().GetGenericArguments();

                        if (genArgs.Length == 1)
                        {
                            if (interfaceType == null || interfaceType.IsAssignableFrom(genArgs[0]))
                            {
                                foreach (var obj in (IEnumerable<T>)memberValue)
                                {
                                    if (obj != null)
                                    {
                                        result.Add(obj);
                                    }
                                }
                            }
                        }
                        else if (genArgs.Length == 2 && memberValue is IDictionary)
                        {
                            // Keys and values are tested separately; for a Dictionary<string,
                            // IDrawingObject> only the values are collected.
                            if (interfaceType == null || interfaceType.IsAssignableFrom(genArgs[0]))
                            {
                                foreach (var key in ((IDictionary)memberValue).Keys)
                                {
                                    if (key != null)
                                    {
                                        result.Add((T)key);
                                    }
                                }
                            }

                            if (interfaceType == null || interfaceType.IsAssignableFrom(genArgs[1]))
                            {
                                foreach (var val in ((IDictionary)memberValue).Values)
                                {
                                    if (val != null)
                                    {
                                        result.Add((T)val);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void GetAllAnnotatedMembers(Type objectType, out MemberInfo[] drawingObjects, out MemberInfo[] resources, out MemberInfo[] dxResources)
        {
            Type iDrawingObject = typeof(IDrawingObject);
            Type iEnumerable = typeof(IEnumerable);
            Type iDictionary = typeof(IDictionary);

            var resourcesList = new List<MemberInfo>();
            var drawingObjectsList = new List<MemberInfo>();

            var membersList = GetAllMembersOf(objectType, typeof(ResourceAttribute), true);

            for (var m = 0; m < membersList.Length; m++)
            {
                var memberInfo = membersList[m];

                Type memberType = GetMemberType(memberInfo);
                // Taken from the declared type, so a non-generic member gets an empty array and
                // can qualify only directly or as an array.
                Type[] memberGenArgs = memberType.GetGenericArguments();

                var isMemberDemanded = iDrawingObject.IsAssignableFrom(memberType);

                isMemberDemanded |= memberType.IsArray && iDrawingObject.IsAssignableFrom(memberType.GetElementType());

                isMemberDemanded |= iEnumerable.IsAssignableFrom(memberType) && (memberGenArgs.Length == 1) && iDrawingObject.IsAssignableFrom(memberGenArgs[0]);

                // A dictionary qualifies when either its key type or its value type is a drawing
                // object, matching the two separate checks in GetAllChildrenObjects.
                isMemberDemanded |= iDictionary.IsAssignableFrom(memberType) && (memberGenArgs.Length == 2) && (iDrawingObject.IsAssignableFrom(memberGenArgs[0]) || iDrawingObject.IsAssignableFrom(memberGenArgs[1]));

                if (isMemberDemanded)
                {
                    drawingObjectsList.Add(memberInfo);
                }
                else
                {
                    resourcesList.Add(memberInfo);
                }
            }

            drawingObjects = (drawingObjectsList).ToArray();
            resources = resourcesList.ToArray();

            // DX members are not split by type. A member carrying both attributes appears in both
            // the resource walk and the DX walk.
            dxResources = GetAllMembersOf(objectType, typeof(DxResourceAttribute), true);

            resourcesList.Clear();
            drawingObjectsList.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static MemberInfo[] GetAllMembersOf(Type type, Type attributeType, bool recursive = false)
        {
            if (attributeType == null)
            {
                return new MemberInfo[0];
            }

            List<MemberInfo> members = new List<MemberInfo>();

            members.AddValues(type.GetAllFields(recursive).Where(f => Attribute.IsDefined(f, attributeType)).ToArray());
            members.AddValues(type.GetAllProperties(recursive).Where(p => Attribute.IsDefined(p, attributeType)).ToArray());

            return members.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Type GetMemberType(object member)
        {
            if ((MemberInfo)member == null)
            {
                return null;
            }

            if (((MemberInfo)member).MemberType == MemberTypes.Field)
            {
                return ((FieldInfo)member).FieldType;
            }

            if (((MemberInfo)member).MemberType == MemberTypes.Property)
            {
                return ((PropertyInfo)member).PropertyType;
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMemberValue(object obj, object member)
        {
            if ((MemberInfo)member == null)
            {
                return null;
            }

            if (((MemberInfo)member).MemberType == MemberTypes.Field)
            {
                return ((FieldInfo)member).GetValue(obj);
            }

            if (((MemberInfo)member).MemberType == MemberTypes.Property)
            {
                return ((PropertyInfo)member).GetValue(obj);
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMemberValue(object obj, object member, object value)
        {
            if ((MemberInfo)member == null)
            {
                return;
            }

            if (((MemberInfo)member).MemberType == MemberTypes.Field)
            {
                ((FieldInfo)member).SetValue(obj, value);

                return;
            }

            if (((MemberInfo)member).MemberType == MemberTypes.Property)
            {
                ((PropertyInfo)member).SetValue(obj, value);
            }
        }

        #endregion
    }
}
