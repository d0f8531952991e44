/*
 * Wraps one memory check finding as a message in the message framework. It carries a severity, a
 * text and, when built with the longer constructor, a number and a memory range given as area,
 * offset and size. Activating the message opens or reuses a memory view and highlights that range.
 * The position, length, icon, colour and details members return fixed empty values, so the message
 * links to no source location.
 */
using System;
using System.Drawing;
using System.Linq;

using PELTELOR.ElreVia.Core.Messages;

namespace PELTELOR.ElreVia.MemoryTools.Checks
{
    public class MemoryCheckMessage : IMessage4, IMessage3, IMessage2, IMessage, IMessageWithCustomActivationMethod
    {
        private string _text;
        /// <summary>
        /// Returned by Prefix for every instance.
        /// </summary>
        private const string PREFIX = "MC";

        /// <summary>
        /// Area, Offset, Size and Number stay null here, so Activate does nothing for messages
        /// built this way.
        /// </summary>
        public MemoryCheckMessage(Severity severity, string text)
        {
            Severity = severity;
            _text = text;
        }

        /// <summary>
        /// The id is exposed as Number, and the range values enable Activate.
        /// </summary>
        public MemoryCheckMessage(Severity severity, string text, uint id, int area, int offset, int size)
            : this(severity, text)
        {
            Area = area;
            Offset = offset;
            Size = size;
            Number = id;
        }

        #region IMessage Member
        public int ProjectHandle
        {
            get
            {
                // Falls back to -1 when no primary project is open.
                int result = -1;
                if( APEnvironment.Engine.Projects.PrimaryProject != null)
                {
                    result = APEnvironment.Engine.Projects.PrimaryProject.Handle;
                }
                return result;
            }
        }

        public Guid ObjectGuid
        {
            get
            {
                // Always empty, because the message points to memory and not to a project object.
                return Guid.Empty;
            }
        }

        public int? Area
        {
            get;
            private set;
        }

        public int? Offset
        {
            get;
            private set;
        }

        public int? Size
        {
            get;
            private set;
        }

        /// <summary>
        /// Position, PositionOffset and Length are all zero because no text location is involved.
        /// </summary>
        public long Position
        {
            get
            {
                return 0L;
            }
        }

        public short PositionOffset
        {
            get
            {
                return 0;
            }
        }

        public short Length
        {
            get
            {
                return 0;
            }
        }

        public Severity Severity
        {
            get;
            private set;
        }

        public string Text
        {
            get
            {
                return _text;
            }
        }

        public Icon Icon
        {
            get
            {
                return null;
            }
        }

        public uint? Number
        {
            get;
            private set;
        }

        public string Prefix
        {
            get
            {
                return PREFIX;
            }
        }

        public MessageDetailsHandler DetailsHandler
        {
            get
            {
                return null;
            }
        }

        public object DetailsHandlerData
        {
            get
            {
                return null;
            }
        }

        public Color FontColor
        {
            get
            {
                return Color.Empty;
            }
        }
        #endregion

        /// <summary>
        /// Acts only when all three of Area, Offset and Size are set, which the longer constructor
        /// guarantees.
        /// </summary>
        public void Activate()
        {
            if (Area != null && Offset != null && Size != null)
            {
                // OpenView may yield null or a view that is not a MemoryView. In that case the
                // first already existing view of the memory view type is used instead.
                var view = APEnvironment.Engine.Frame.OpenView(View.MemoryViewFactory.TypeGuid, null) as View.MemoryView;
                if(view == null)
                {
                    view = APEnvironment.Engine.Frame.GetViews(View.MemoryViewFactory.TypeGuid).FirstOrDefault() as View.MemoryView;
                }
                if (view != null)
                {
                    APEnvironment.Engine.Frame.ActiveView = view;
                    // Loading starts at the finding's offset, so the segment marked next begins at
                    // the top of the loaded data.
                    view.LoadData(Area.Value, (ulong)Offset.Value);
                    view.MarkSuspiciousSegment((ulong)Offset.Value, (ulong)Size.Value);
                    view.ScrollToTop();
                }
            }
        }
    }

    /// <summary>
    /// Warning numbers for memory check findings, which run from 1 to 14.
    /// </summary>
    public enum CheckMessageIDs
    {
        WrnSuspiciousBooleanValue = 1,
        WrnEnumValueNotInRange = 2,
        WrnSubrangeNotInRange = 3,
        WrnStringNotTerminated = 4,
        WrnPointerNotAligned = 5,
        WrnPointerNoValidAddress = 6,
        WrnPointerNotPointingToType = 7,
        WrnImplicitFunctionPointerAddressMismatch = 8,
        WrnInterfacePointerNotPointingToInterfacePointerEntryInFB = 9,
        WrnVFTablePointerInvalid = 10,
        WrnCodeModified = 11,
        WrnConstantChanged = 12,
        WrnInvalidInstanceVFTablePointer = 13,
        WrnVFTableInconsistent = 14,
    }
}
