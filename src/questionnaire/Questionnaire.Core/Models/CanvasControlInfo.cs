/*
 * Plain data holders: CanvasControlInfo bundles one canvas element's index, id, type, position,
 * font size, text and paint, and HexColor pairs a color label with its hex string.
 */
using System;
using Questionnaire.Core.Util;
using SkiaSharp;

namespace Questionnaire.Core.Models
{
    public class CanvasControlInfo
    {
        public int Index;
        public long Id;
        public CanvasControlType CtrlType;
        public float X;
        public float Y;
        public object Control;
        public float FontSize;
        public string Text;
        public SKPaint Paint;
    }
    public class HexColor
    {
        public string ColorText { get; set; }
        public string HexValue { get; set; }
    }
}
