/*
 * Turns captured cursor data into an overlay message, with coordinates made relative to the
 * frame's top-left: cursor (500, 300) in a frame at (100, 50) gives (400, 250).
 */
using System;
using System.Drawing;
using RendaTor.Common;

namespace RendaTor.API.DTO
{
    public static class IconOverlayMessageExtension
    {
        public static IconOverlayMessage ToOverlayMessage(this CursorData cursorData, long timeStamp, Rectangle position)
        {
            return new IconOverlayMessage
            {
                PositionX = cursorData.PositionX - position.Left,
                PositionY = cursorData.PositionY - position.Top,
                Icon = cursorData.IconData == null ? null : Convert.ToBase64String(cursorData.IconData),
                TimeStamp = timeStamp,
            };
        }
    }
}
