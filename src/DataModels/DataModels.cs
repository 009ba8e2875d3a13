/*
 * Plain serializable records that hold the state of a drawing for saving and loading, with
 * Serializablelist as the root that gathers dots, lines, environment content, drawing settings,
 * title blocks, runs and legend data. EnvironmentInfo groups plot, dimension, shape, line, text
 * box and asset records, DrawingInfo carries a list of defect records, and LineInfo carries a list
 * of reference overlays. Each constructor copies its arguments into public fields one to one. The
 * exceptions are PointInfo and DotInfo, which drop the z coordinate of the position, and LineInfo,
 * which turns an empty branch port into "Center". List arguments are stored by reference, not
 * copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static LegendScript;

namespace DataModels
{
    /// <summary>
    /// Marked [Serializable] so Unity can serialize its public fields. It holds one list per kind
    /// of item, and squares and circles are separate lists even though both use ShapeInfo.
    /// </summary>
    [Serializable]
    public class EnvironmentInfo
    {
        public List<DimensionInfo> dimensions;
        public List<PlotInfo> plots;
        public List<ShapeInfo> squares;
        public List<ShapeInfo> circles;
        public List<LineShapeInfo> lines;
        public List<TextBoxInfo> textboxes;
        public List<AssetInfo> assets;


        /// <summary>
        /// The passed list references are kept as they are. A null argument leaves that field null,
        /// and later edits to a caller's list show up here too.
        /// </summary>
        public EnvironmentInfo(List<DimensionInfo> _dimensions, List<PlotInfo> _plots,
            List<ShapeInfo> _squares, List<ShapeInfo> _circles, List<LineShapeInfo> _lines, List<TextBoxInfo> _TextBoxes, List<AssetInfo> _assets)
        {
            this.dimensions = _dimensions;
            this.plots = _plots;
            this.squares = _squares;
            this.circles = _circles;
            this.lines = _lines;
            this.textboxes = _TextBoxes;
            this.assets = _assets;
        }
    }


    /// <summary>
    /// Image record that carries the picture itself as a Base64 string in imageBase64, together
    /// with its placement, opacity, sortingOrder and locked flag.
    /// </summary>
    [Serializable]
    public class InsertedImageInfo
    {
        public string code;
        public string imageName;
        public string imageBase64;
        public Vector3 position;
        /// <summary>
        /// Size is a Vector2 here, while position and rotation are Vector3.
        /// </summary>
        public Vector2 size;
        public Vector3 rotation;
        public float opacity;
        public int sortingOrder;
        public bool locked;

        /// <summary>
        /// The parameters share the field names, so each assignment needs this. to reach the field;
        /// without it the parameter would just be assigned to itself.
        /// </summary>
        public InsertedImageInfo(
            string code,
            string imageName,
            string imageBase64,
            Vector3 position,
            Vector2 size,
            Vector3 rotation,
            float opacity,
            int sortingOrder,
            bool locked)
        {
            this.code = code;
            this.imageName = imageName;
            this.imageBase64 = imageBase64;
            this.position = position;
            this.size = size;
            this.rotation = rotation;
            this.opacity = opacity;
            this.sortingOrder = sortingOrder;
            this.locked = locked;
        }
    }

    [System.Serializable]
    public class AssetInfo
    {
        public string name;
        public Vector3 pos;
        /// <summary>
        /// Size is a full Vector3, unlike the Vector2 size of InsertedImageInfo.
        /// </summary>
        public Vector3 size;
        public Vector3 rotation;

        public bool enclosed;

        public string code;    // ← NEW

        /// <summary>
        /// The initializer of 1 runs before the constructor body, which always overwrites it with
        /// _sortingOrder. Through this constructor the 1 therefore never survives.
        /// </summary>
        public int sortingOrder = 1;

        public AssetInfo(string _name, Vector3 _pos, Vector3 _size, Vector3 _rotation, bool _enclosed, string _code, int _sortingOrder)
        {
            name = _name;
            pos = _pos;
            size = _size;
            rotation = _rotation;
            enclosed = _enclosed;
            this.code = _code;
            this.sortingOrder = _sortingOrder;
        }
    }

    /// <summary>
    /// Dimension record made of a base Position, a list of PosSizeinfo parts in Dimdata, a font
    /// size, and anchor data kept as a single string.
    /// </summary>
    [Serializable]
    public class DimensionInfo
    {
        public string name;
        public Vector3 Position;
        public List<PosSizeinfo> Dimdata;

        public float fontsize; // ← NEW
        public string anchorData;      // JSON of [{A:{name,point},B:{name,point}}, …]
        public string code;            // ← NEW

        /// <summary>
        /// anchorData is stored as a raw string. Nothing here parses or checks it, so malformed
        /// JSON is only found by the code that reads it.
        /// </summary>
        public DimensionInfo(string _name, Vector3 _position, List<PosSizeinfo> _dimdata, float _fontsize, string _anchorData, string _code)
        {
            this.name = _name;
            this.Position = _position;
            this.Dimdata = _dimdata;
            this.fontsize = _fontsize;
            this.anchorData = _anchorData;
            this.code = _code;
        }
    }

    [Serializable]
    public class PosSizeinfo
    {
        public string name;
        public string textinput;
        public Vector3 position;
        public Vector3 size;
        public Vector3 rotation;

        /// <summary>
        /// The _pos parameter ends up in the position field; the other parameters map to fields of
        /// the same base name.
        /// </summary>
        public PosSizeinfo(string _name, string _textinput, Vector3 _pos, Vector3 _size, Vector3 _rotation)
        {
            this.name = _name;
            this.textinput = _textinput;
            this.position = _pos;
            this.size = _size;
            this.rotation = _rotation;
        }
    }

    /// <summary>
    /// Plot record holding an ordered list of PlotPointInfo points, a position, a rotation, a lock
    /// flag, outline and infill shading, and a sortingOrder.
    /// </summary>
    [Serializable]
    public class PlotInfo
    {
        public string code;
        public string name;
        public Vector3 PlotPos;
        public Vector3 PlotRotation;
        public List<PlotPointInfo> points;
        public bool islocked;

        //Shading
        public bool isOutline;
        /// <summary>
        /// Colours and opacities are held as strings, not as Color or float values, so any code
        /// that reads them must parse them; outlineType is an array of strings.
        /// </summary>
        public string OutlineColour;
        public string OutlineOpacity;
        public string InfilColour;
        public string InfilOpacity;
        public string[] outlineType;
        public float outlineThickness;

        public int sortingOrder;

        /// <summary>
        /// The fourteen parameters are assigned one to one, though in a slightly different order
        /// from their declaration (islocked before points).
        /// </summary>
        public PlotInfo(string _code, string _name, Vector3 _plotpos, Vector3 _PlotRotation, List<PlotPointInfo> _points, bool _islocked, bool _isOutline, string _OutlineColour,
       string _outlineOpacity, string _InfilColour, string _infilOpacity, string[] _outlineType, float _outlineThickness, int _sortingOrder)
        {
            code = _code;
            name = _name;
            PlotPos = _plotpos;
            PlotRotation = _PlotRotation;
            islocked = _islocked;
            points = _points;

            isOutline = _isOutline;
            OutlineColour = _OutlineColour;
            OutlineOpacity = _outlineOpacity;
            InfilColour = _InfilColour;
            InfilOpacity = _infilOpacity;
            outlineType = _outlineType;
            outlineThickness = _outlineThickness;

            sortingOrder = _sortingOrder;
        }
    }

    [Serializable]
    public class PlotPointInfo
    {
        public Vector3 position;
        public bool isCurvePoint;

        /// <summary>
        /// Unlike PointInfo, this keeps the z coordinate of the given position unchanged.
        /// </summary>
        public PlotPointInfo(Vector3 _position, bool _isCurvePoint)
        {
            this.position = _position;
            this.isCurvePoint = _isCurvePoint;
        }
    }

    /// <summary>
    /// Shared record for squares and circles; EnvironmentInfo keeps the two kinds in separate
    /// lists, and shapeIdentifier is stored alongside.
    /// </summary>
    [Serializable]
    public class ShapeInfo
    {
        // NEW
        public string code;
        public string shapeIdentifier;   // "Square" or "Circle"
        public int sortingOrder;         // absolute Order-in-Layer

        public string name;
        public Vector3 position;
        public Vector3 size;
        public Vector3 rotation;

        //SHADING
        public bool isoutline;
        /// <summary>
        /// Outline colour and both opacities are strings, while outlineWeight is a float.
        /// </summary>
        public string outlineColour;
        public string outlineOpacity;
        public float outlineWeight;

        public string InfilColour;
        public string InfilOpacity;

        /// <summary>
        /// Thirteen parameters, with runs of the same type next to each other (three Vector3, then
        /// three strings around a float). Passing them out of order still compiles, so call sites
        /// must follow this exact order.
        /// </summary>
        public ShapeInfo(
            string _Code,
            string _shapeIdentifier,
            int _sortingOrder,
            string _name,
            Vector3 _position,
            Vector3 _size,
            Vector3 _rotation,
            bool _isoutline,
            string _outlinecol,
            string _outlineOpacity,
            float _outlineWeight,
            string _infilcol,
            string _infilOpacity)
        {
            code = _Code;
            shapeIdentifier = _shapeIdentifier;
            sortingOrder = _sortingOrder;

            name = _name;
            position = _position;
            size = _size;
            rotation = _rotation;

            isoutline = _isoutline;
            outlineColour = _outlinecol;
            outlineOpacity = _outlineOpacity;
            outlineWeight = _outlineWeight;

            InfilColour = _infilcol;
            InfilOpacity = _infilOpacity;
        }
    }

    /// <summary>
    /// Line shape record with an ordered list of PointInfo points, looped and spline flags, weight,
    /// a linetype string, a hex colour string and a float opacity.
    /// </summary>
    [Serializable]
    public class LineShapeInfo
    {
        public string name;
        public string code;
        public bool islooped;
        public bool isSpline;

        public float weight;
        public string linetype;
        public string hexcol;
        /// <summary>
        /// Opacity is a float here, while ShapeInfo and PlotInfo keep their opacities as strings.
        /// </summary>
        public float opacity;
        public List<PointInfo> points;

        public int sortingOrder;
        /// <summary>
        /// The last parameter has the same name as the field, hence this.sortingOrder. The other
        /// parameters carry an underscore prefix and need no this.
        /// </summary>
        public LineShapeInfo(string _name, string _code, bool _islooped, bool _isspline, float _weight, string _linetype, string _hexcol, float _opacity,
           List<PointInfo> _points, int sortingOrder)
        {
            name = _name;
            code = _code;
            islooped = _islooped;
            isSpline = _isspline;

            weight = _weight;
            linetype = _linetype;
            hexcol = _hexcol;
            opacity = _opacity;

            points = _points;

            this.sortingOrder = sortingOrder;
        }
    }

    [Serializable]
    public class PointInfo
    {
        public Vector3 position;
        public bool isCurvePoint;

        /// <summary>
        /// The z coordinate is dropped whatever is passed: (3, 4, 5) is stored as (3, 4, 0), while
        /// isCurvePoint is kept as given.
        /// </summary>
        public PointInfo(Vector3 _position, bool _isCurvePoint)
        {
            // Force Z=0!!
            this.position = new Vector3(_position.x, _position.y, 0f);
            this.isCurvePoint = _isCurvePoint;
        }
    }

    /// <summary>
    /// Text box record with text, transform, bold, italic, underline and highlight flags, a
    /// highlight colour and opacity, a text colour and alpha, and a font size.
    /// </summary>
    [Serializable]
    public class TextBoxInfo
    {
        public string code;
        public string text;
        public Vector3 position;
        public Vector3 size;
        public Vector3 rotation;

        public bool isbold;
        public bool isitalic;
        public bool isunderline;
        public bool ishighlight;
        public string highlightcol;
        public float highlightopacity;
        public string hexcolour;
        public float textalpha;
        public float fontsize;

        /// <summary>
        /// All fourteen values are stored unchanged. Setting ishighlight to false does not clear
        /// highlightcol or highlightopacity, so those keep whatever was passed.
        /// </summary>
        public TextBoxInfo(
        string _code,
        string _text,
        Vector3 _position,
        Vector3 _size,
        Vector3 _rotation,
        bool _isbold,
        bool _isitalic,
        bool _isunderline,
        bool _ishighlight,
        string _highlightcol,
        float _highlightOpacity,
        string _hexcolour,
        float _textalpha,
        float _fontsize
    )
        {
            code = _code;
            text = _text;
            position = _position;
            size = _size;
            rotation = _rotation;
            isbold = _isbold;
            isitalic = _isitalic;
            isunderline = _isunderline;
            ishighlight = _ishighlight;
            highlightcol = _highlightcol;
            highlightopacity = _highlightOpacity;
            hexcolour = _hexcolour;
            textalpha = _textalpha;
            fontsize = _fontsize;
        }
    }

    /// <summary>
    /// Defect record with two positions (defectpos and textpos), the same text styling fields as
    /// TextBoxInfo, and a target made of lineCode, labelCode, two indices and the float
    /// targetSegmentT.
    /// </summary>
    [Serializable]
    public class DefectInfo
    {
        public string text;
        public Vector3 defectpos;
        public Vector3 textpos;

        public bool isbold;
        public bool isitalic;
        public bool isunderline;
        public bool ishighlight;
        public string highlightcol;
        public float highlightopacity;
        public string hexcolour;
        public float textalpha;
        public float fontsize;

        public string lineCode;
        public string labelCode;
        public int targetLaneIndex;
        public int targetSegmentIndex;
        public float targetSegmentT;

        /// <summary>
        /// Seventeen parameters, copied in declaration order. Several neighbouring ones share a
        /// type (four bools, two ints), so a swapped argument still compiles.
        /// </summary>
        public DefectInfo(
        string _text,
        Vector3 _defectpos,
        Vector3 _textpos,
        bool _isbold,
        bool _isitalic,
        bool _isunderline,
        bool _ishighlight,
        string _highlightcol,
        float _highlightOpacity,
        string _hexcolour,
        float _textalpha,
        float _fontsize,
        string _linecode,
        string _labelCode,
        int _targetLaneIndex,
        int _targetSegmentIndex,
        float _targetSegmentT
    )
        {
            text = _text;
            defectpos = _defectpos;
            textpos = _textpos;
            isbold = _isbold;
            isitalic = _isitalic;
            isunderline = _isunderline;
            ishighlight = _ishighlight;
            highlightcol = _highlightcol;
            highlightopacity = _highlightOpacity;
            hexcolour = _hexcolour;
            textalpha = _textalpha;
            fontsize = _fontsize;
            lineCode = _linecode;
            labelCode = _labelCode;
            targetLaneIndex = _targetLaneIndex;
            targetSegmentIndex = _targetSegmentIndex;
            targetSegmentT = _targetSegmentT;
        }
    }

    /// <summary>
    /// Line record with colour and opacity as strings, a type string, several flags, arrow
    /// settings, thickness, a count, reference overlays, lists of dot codes and indices, and branch
    /// start and end ports.
    /// </summary>
    [Serializable]
    public class LineInfo
    {
        public string code;
        public string Line_Name;
        public Vector3 lineobjpos;
        public string Color;
        public string opacity;
        public string Type;
        public bool branchedline;
        public bool isDownStream;
        public bool blindline;
        public bool isgullyline;
        public string arrowType;
        public int arrowCount;
        public float arrowSize;
        public float lineThickness;
        public int lineCount;
        public List<RefOverlayInfo> RefOverlays;

        public List<string> dotCodes;
        public List<int> dotIndices;
        /// <summary>
        /// The constructor does not set dots, so it is null after construction until assigned
        /// directly.
        /// </summary>
        public List<DotInfo> dots;

        public string arrowflip;
        public string linetype;
        public string isCreate;

        // NEW: force branch connector to start from chamber Center vs chamber Port (e.g., SE/SW).
        public string branchStartPort = "Center";

        // True only if user explicitly chose a start port (or loaded a saved explicit port).
        // Prevents auto default alignment from overriding existing port-connected branch lines.
        public bool hasExplicitBranchStartPort = false;
        /// <summary>
        /// End-port counterpart of branchStartPort and hasExplicitBranchStartPort, with the same
        /// "Center" default.
        /// </summary>
        public string branchEndPort = "Center";
        public bool hasExplicitBranchEndPort = false;


        /// <summary>
        /// The four branch port parameters are optional, so a call that passes only the first 21
        /// arguments gets "Center" and false for both ends.
        /// </summary>
        public LineInfo(string _code,
                        string _name,
                        Vector3 _lineobjpos,
                        string _color,
                        string _opacity,
                        string sewerType,
                        bool _branchedline,
                        bool _isDownStream,
                        bool _blindLine,
                        bool _gullyLine,
                        string _arrowType,
                        int _arrowCount,
                        float _arrowSize,
                        float _lineThickness,
                        int _lineCount,
                        List<RefOverlayInfo> _refOverlays,
                        List<string> _dotCodes,
                        List<int> _dotIndices,
                        string _arrowflip, string _linetype, string _iscreate,
                        string _branchStartPort = "Center",
                        bool _hasExplicitBranchStartPort = false,
                        string _branchEndPort = "Center",
                        bool _hasExplicitBranchEndPort = false

            )
        {
            code = _code;
            Line_Name = _name;
            lineobjpos = _lineobjpos;
            Color = _color;
            opacity = _opacity;
            // The sewerType parameter is stored in the Type field.
            Type = sewerType;
            branchedline = _branchedline;
            isDownStream = _isDownStream;
            blindline = _blindLine;
            isgullyline = _gullyLine;
            arrowType = _arrowType;
            arrowCount = _arrowCount;
            arrowSize = _arrowSize;
            lineThickness = _lineThickness;
            lineCount = _lineCount;
            RefOverlays = _refOverlays;
            dotCodes = _dotCodes;
            dotIndices = _dotIndices;
            arrowflip = _arrowflip;
            linetype = _linetype;
            isCreate = _iscreate;
            // A null or empty port becomes "Center", so branchStartPort is never empty after
            // construction; a value such as "SE" is kept unchanged.
            branchStartPort = string.IsNullOrEmpty(_branchStartPort) ? "Center" : _branchStartPort;
            // The explicit flag is stored as given and is not tied to the port value: passing ("",
            // true) yields "Center" with the flag still true.
            hasExplicitBranchStartPort = _hasExplicitBranchStartPort;
            // Same rule for the end port: null or empty becomes "Center".
            branchEndPort = string.IsNullOrEmpty(_branchEndPort) ? "Center" : _branchEndPort;
            hasExplicitBranchEndPort = _hasExplicitBranchEndPort;

        }
    }

    /// <summary>
    /// Reference overlay record, held in LineInfo.RefOverlays. It has object and text positions and
    /// scales, text styling, and size, material and length kept as strings.
    /// </summary>
    [Serializable]
    public class RefOverlayInfo
    {
        /// <summary>
        /// [Header("")] draws an empty heading in the Inspector, which only adds a gap above name.
        /// </summary>
        [Header("")]
        public string name;
        /// <summary>
        /// isNew is a string, not a bool.
        /// </summary>
        public string isNew;

        // REFSTUFF
        public Vector3 refobjposition; // NEW (center/anchor)
        public Vector3 refobjscale;
        public Vector3 reftextscale;
        public Vector3 reftextpos; // NEW (center/anchor)
        public float reftextsize;
        public bool isbold;
        public bool isitalic;
        public bool isunderline;
        public bool ishighlight;
        public string highlightcol;
        public float highlightopacity;
        public string textcolor;
        public float textalpha;
        public string size;
        public string material;
        public string length;

        public RefOverlayInfo(
       string _name,
       string _isNew,
       Vector3 _refobjpos,
       Vector3 _refobjscale,
       Vector3 _reftextscale,
       Vector3 _reftextpos,
       float _reftextsize,
       bool _isbold,
       bool _isitalic,
       bool _isunderline,
       bool _ishighlight,
       string _highlightcol,
       float _highlightOpacity,
       string _textcolor,
       float _textalpha,
       string _size,
       string _material,
       string _length)
        {
            this.name = _name;
            this.isNew = _isNew;

            this.refobjposition = _refobjpos;
            this.refobjscale = _refobjscale;
            this.reftextscale = _reftextscale;
            this.reftextpos = _reftextpos;
            this.reftextsize = _reftextsize;

            this.isbold = _isbold;
            this.isitalic = _isitalic;
            this.isunderline = _isunderline;
            this.ishighlight = _ishighlight;
            this.highlightcol = _highlightcol;
            this.highlightopacity = _highlightOpacity;

            this.textcolor = _textcolor;
            this.textalpha = _textalpha;

            this.size = _size;
            this.material = _material;
            this.length = _length;
        }
    }

    /// <summary>
    /// Point record carrying drain object size, rotation and pivot, reference and invert level text
    /// with their own colours, sizes and styles, type flags, preference strings, two attach
    /// positions and the blind-parallel fields.
    /// </summary>
    [Serializable]
    public class DotInfo
    {
        public string linecode;
        public string blindlinecode;
        public int indexOnLine;
        public float colorOpacity;
        public string colorHex;
        [Header("DrainStuff")]
        public Vector3 DrainSize;
        public Vector3 ConnectionPoint; // ← Designated connection reference position
        public Vector3 DrainRotation;
        public Vector2 Pivot;  //Bottom = 0,0  Top = 0,1
        public string objectName;
        public string objTag;

        [Header("General")]
        public string reference;
        public string invertlevel;
        public Vector3 position;
        public string code;

        [Header("")]
        public string RefHexColour;
        public string ILHexColour;
        public float refopacity;
        public float ILopacity;

        [Header("Bools")]
        public bool isbend;
        public bool isblindpoint;
        public bool isbranchMh;
        /// <summary>
        /// This empty [Header("")] applies to the next field, rotation, and leaves a blank heading
        /// above it in the Inspector.
        /// </summary>
        [Header("")]



        public Vector3 rotation;

        public Vector3 refpos; // NEW
        public float refsize;
        public float ilsize;
        public bool isRefbold;
        public bool isILbold;

        public bool isRefitalic;
        public bool isILitalic;

        public bool isRefunderline;
        public bool isILunderline;

        public bool ishighlight;
        public string highlightcol;
        public float highlightopacity;

        [Header("Preference")]
        public string Sewertype;
        public string chambertype;

        public Vector3 AttachPosA;
        public Vector3 AttachPosB;

        public bool isCombineNode;

        // Exact blind-parallel payload needed to restore parenthesised branch semantics.
        public bool hasBlindParallelData;
        /// <summary>
        /// blindTargetLane defaults to -1 in the constructor. A dot built without the optional
        /// arguments therefore holds -1 here, hasBlindParallelData false, an empty core line code
        /// and a zero logical position.
        /// </summary>
        public int blindTargetLane;
        public string blindTargetCoreLineCode;
        public Vector3 blindLogicalPosition;

        /// <summary>
        /// Forty parameters are required and four are optional. Many adjacent ones share a type
        /// (strings, floats, bools), so a swap compiles silently and call sites must keep this
        /// exact order.
        /// </summary>
        public DotInfo(string _linecode, string _blindlinecode, int _IndexOnLine, float _opacity, string _ColorHex, Vector3 _DrainSize, Vector3 _connectionPoint, Vector3 _DrainRotation, Vector2 _pivot,
            string _objname, string _objtag, string _Reference, string _InvertLevel, Vector3 _position, string _code, string _RefHexColour, string _IlHexColour,
            float _refopacity, float _ilopacity, bool _isbend, bool _isblindpoint, bool _isbranchmh,
            Vector3 _rotation, Vector3 _refpos, float _refsize, float _ilsize, bool _isRefbold, bool _isILBold,
            bool _isRefitalic, bool _isILitalic, bool _isRefunderline, bool _isILunderline, bool _ishighlight,
            string _highlightcol, float _highlightopacity, string _sewertype, string _chambertype,
            Vector3 _AttachPointA, Vector3 _AttachPointB, bool _isCombineNode,
            bool hasBlindParallelData = false, int blindTargetLane = -1,
            string blindTargetCoreLineCode = "", Vector3 blindLogicalPosition = default)
        {
            this.linecode = _linecode;
            this.blindlinecode = _blindlinecode;
            this.indexOnLine = _IndexOnLine;
            // The _opacity parameter is stored in colorOpacity.
            this.colorOpacity = _opacity;
            this.colorHex = _ColorHex;
            this.DrainSize = _DrainSize;
            this.ConnectionPoint = _connectionPoint;
            this.DrainRotation = _DrainRotation;
            this.Pivot = _pivot;
            this.objectName = _objname;
            this.objTag = _objtag;
            this.reference = _Reference;
            this.invertlevel = _InvertLevel;
            // Only position loses its z: (2, 7, -1) becomes (2, 7, 0). ConnectionPoint, refpos,
            // AttachPosA, AttachPosB and blindLogicalPosition keep their z as passed.
            this.position = new Vector3(_position.x, _position.y, 0);
            this.code = _code;
            this.RefHexColour = _RefHexColour;
            this.ILHexColour = _IlHexColour;
            this.refopacity = _refopacity;
            this.ILopacity = _ilopacity;
            this.isbend = _isbend;
            this.isblindpoint = _isblindpoint;
            this.isbranchMh = _isbranchmh;

            this.rotation = _rotation;

            this.refpos = _refpos;
            this.refsize = _refsize;
            this.ilsize = _ilsize;
            this.isRefbold = _isRefbold;
            this.isILbold = _isILBold;
            this.isRefitalic = _isRefitalic;
            this.isILitalic = _isILitalic;
            this.isRefunderline = _isRefunderline;
            this.isILunderline = _isILunderline;
            this.ishighlight = _ishighlight;
            this.highlightcol = _highlightcol;
            this.highlightopacity = _highlightopacity;
            this.Sewertype = _sewertype;
            this.chambertype = _chambertype;
            this.AttachPosA = _AttachPointA;
            this.AttachPosB = _AttachPointB;
            this.isCombineNode = _isCombineNode;

            // The optional parameters share the field names, hence this. on each. A default
            // Vector3 for blindLogicalPosition is (0, 0, 0).
            this.hasBlindParallelData = hasBlindParallelData;
            this.blindTargetLane = blindTargetLane;
            this.blindTargetCoreLineCode = blindTargetCoreLineCode;
            this.blindLogicalPosition = blindLogicalPosition;
        }

    }

    [System.Serializable]
    public class corelineInfo
    {
        public string name;
        public Vector3 position; // When writing info, pass in tempObject.transform.localPosition instead of position.

        public corelineInfo(string _name, Vector3 _position)
        {
            this.name = _name;
            this.position = _position;
        }
    }

    /// <summary>
    /// Named group with a local position and a list of line code strings.
    /// </summary>
    [Serializable]
    public class RunInfo
    {
        public string runName;
        public Vector3 runLocalPosition;
        public List<string> lineCodes;

        /// <summary>
        /// The runPosition parameter is stored in runLocalPosition.
        /// </summary>
        public RunInfo(string runName, Vector3 runPosition, List<string> lineCodes)
        {
            this.runName = runName;
            this.runLocalPosition = runPosition;
            this.lineCodes = lineCodes;
        }
    }

    /// <summary>
    /// Per-drawing settings covering grid values (several as strings), image opacity, scale and
    /// rotation, a Vector4 rect and a UV window, view position and zoom, map settings, defects and
    /// a global sorting value.
    /// </summary>
    [Serializable]
    public class DrawingInfo
    {
        public string filename;

        public float gridsize;
        public float gridopacity;
        public string gridType;
        public string gridToggle;
        public string gridSnap;
        public string gridGuide;
        public float imageopacity;

        public Vector3 ImageScale;
        public Vector3 ImageRotation;
        public Vector4 RectSize;
        public Vector2 UV_XY;
        public Vector2 UV_WH;
        public Vector3 drawingpos;
        public float drawingZoom;

        //GMAP
        public bool isGmapenabled;
        public float lat;
        public float lon;
        public int GmapZoom;
        public string maptype;
        public float GmapOpacity;
        public Vector2 mapSize;

        public List<DefectInfo> defects;
        public int globalSortingValue;

        /// <summary>
        /// The parameters arrive in a different order from the assignments below (mapSize is set
        /// early). Each assigned field takes the parameter of the matching name.
        /// </summary>
        public DrawingInfo(string _filename, float _gridSize, float _gridopacity, string _gridType, string _GridToggle, string _gridSnap, string _gridGuide, float _imageopacity,
            Vector3 _ImagePos, Vector3 _ImageScale, Vector3 _ImageRotation, Vector4 _rectSize, Vector2 _UV_XY, Vector2 _UV_WH, Vector3 _drawingpos, float _drawingZoom,
            bool _isGmapEnabled, float _lat, float _lon, int _gmapzoon, string _maptype, float _gmapopacity, Vector2 _mapsize, List<DefectInfo> _defects, int _globalSortingValue)
        {
            this.filename = _filename;
            this.gridsize = _gridSize;
            this.gridopacity = _gridopacity;
            this.gridType = _gridType;
            this.gridToggle = _GridToggle;
            this.gridSnap = _gridSnap;
            this.gridGuide = _gridGuide;
            this.imageopacity = _imageopacity;
            this.mapSize = _mapsize;
            this.ImageScale = _ImageScale;
            this.ImageRotation = _ImageRotation;
            this.RectSize = _rectSize;
            this.UV_XY = _UV_XY;
            this.UV_WH = _UV_WH;
            //drawing pos
            this.drawingpos = _drawingpos;
            this.drawingZoom = _drawingZoom;

            //GMAP
            this.isGmapenabled = _isGmapEnabled;
            this.lat = _lat;
            this.lon = _lon;
            this.GmapZoom = _gmapzoon;
            this.maptype = _maptype;
            this.GmapOpacity = _gmapopacity;

            // The defects list reference is kept as given, so a null argument leaves defects null.
            this.defects = _defects;

            this.globalSortingValue = _globalSortingValue;
        }

    }

    /// <summary>
    /// Header and content text pair, listed in Serializablelist.TitleBlocks.
    /// </summary>
    [Serializable]
    public class BlockData
    {
        public string headerText;
        public string contentText;

        public BlockData(string _headerText, string _contentText)
        {
            headerText = _headerText;
            contentText = _contentText;
        }
    }


    /// <summary>
    /// Root object of a save. The class has no constructor or field initializers, so every list and
    /// string starts null until set.
    /// </summary>
    [Serializable]
    public class Serializablelist
    {
        public string saveVersion;
        public string lastSaved;

        public List<DotInfo> Dots;
        public List<LineInfo> Lines;
        public List<EnvironmentInfo> Environment;
        public List<DrawingInfo> Drawinging;
        public string OverlayIMG_String;
        public List<BlockData> TitleBlocks;


        public List<RunInfo> Runs;
        /// <summary>
        /// LegendSaveData comes from LegendScript, reached through the using static directive.
        /// </summary>
        public LegendSaveData Legend;
    }

}
