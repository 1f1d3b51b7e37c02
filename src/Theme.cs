/*
 * Builds every texture and IMGUI style the game draws with at runtime, with no image assets. Build
 * fills the shared static texture fields and the board palettes. Each texture is painted per pixel
 * through Paint from signed-distance shapes, which Cov turns into a one-pixel antialiased edge and
 * Over composites back to front. BuildStyles then creates the GUIStyle fields, and its button and
 * field styles take Button, ButtonHover, ButtonDown and Field as backgrounds, so Build has to run
 * first or those backgrounds are null.
 */
using UnityEngine;

namespace Minesweeper3000
{
    // Procedurally-drawn visual identity: gradient board, glossy tiles, neon motifs.
    public static class Theme
    {
        public static Palette[] Boards;

        public static Texture2D White;
        public static Texture2D Mine;
        public static Texture2D Flag;
        public static Texture2D Blossom;
        public static Texture2D Clock;
        public static Texture2D Cross;
        public static Texture2D Panel;
        public static Texture2D Button;
        public static Texture2D ButtonHover;
        public static Texture2D ButtonDown;
        public static Texture2D Field;
        public static Texture2D Focus;
        public static Texture2D Dim;
        public static Texture2D Ring;
        public static Texture2D Dot;
        public static Texture2D MenuBar;
        public static Texture2D MenuPanel;
        public static Texture2D MenuHot;
        public static Texture2D Pill;
        public static Texture2D Flash;
        public static Texture2D Logo;

        public static Font Ui;

        public static GUIStyle Label;
        public static GUIStyle LabelBold;
        public static GUIStyle LabelSmall;
        public static GUIStyle LabelCenter;
        public static GUIStyle Title;
        public static GUIStyle Big;
        public static GUIStyle Number;
        public static GUIStyle ButtonStyle;
        public static GUIStyle MenuItem;
        public static GUIStyle Hud;
        public static GUIStyle Tip;
        public static GUIStyle FieldStyle;

        public static readonly Color Text = new Color(0.90f, 0.93f, 1f);
        public static readonly Color SubText = new Color(0.65f, 0.71f, 0.85f);
        /// <summary>
        /// Nine entries, indices 0 to 8, with index 0 fully transparent.
        /// </summary>
        public static readonly Color[] NumberColors = new Color[]
        {
            Color.clear,
            Hex("#5CC8FF"), Hex("#7EE08A"), Hex("#FF8A65"),
            Hex("#C792EA"), Hex("#FFC857"), Hex("#4DE1D2"), Hex("#FF6FA8"), Hex("#E8EDF7"),
        };

        public static Color Hex(string h)
        {
            // The bool from TryParseHtmlString is discarded; every caller in this file passes a
            // literal in the form "#RRGGBB".
            Color c; ColorUtility.TryParseHtmlString(h, out c); return c;
        }

        public static void Build()
        {
            White = Solid(Color.white);
            Dim = Solid(new Color(0.02f, 0.03f, 0.08f, 0.62f));

            // Each MakeBoard call lists its hex strings in the order of MakeBoard's parameters:
            // background top and bottom, hidden tile top and bottom, hover top and bottom,
            // pressed, revealed, revealed edge, accent, glow.
            Boards = new Palette[]
            {
                MakeBoard("Glacier Blue", "#0A1022", "#1C2A5C",
                    "#6FA8FF", "#3A62D6", "#9CC6FF", "#5A86F0", "#2B3F7A",
                    "#131C33", "#22305A", "#5BC0FF", "#8FD3FF"),
                MakeBoard("Jade Green", "#06140F", "#10402C",
                    "#5EE0A0", "#1F9A62", "#8EF0C0", "#36B87D", "#1F5C44",
                    "#0F2219", "#1C3D2E", "#48E5A8", "#A2FFD6"),
            };

            // RoundRect arguments are texture size, corner radius, top and bottom fill, edge
            // colour, edge width and shine strength.
            Panel = RoundRect(64, 16f, Hex("#1B2238"), Hex("#141A2C"),
                Hex("#3C4B7A"), 2f, 0.06f);
            MenuPanel = RoundRect(64, 10f, Hex("#1A2136"), Hex("#151B2D"),
                Hex("#38466F"), 1.5f, 0f);
            Button = RoundRect(48, 10f, Hex("#34467A"), Hex("#26345E"),
                Hex("#4A5E9A"), 1.5f, 0.12f);
            ButtonHover = RoundRect(48, 10f, Hex("#4560A6"), Hex("#304680"),
                Hex("#6F8BD8"), 1.5f, 0.15f);
            ButtonDown = RoundRect(48, 10f, Hex("#22305A"), Hex("#2A3A6A"),
                Hex("#4A5E9A"), 1.5f, 0f);
            Field = RoundRect(32, 6f, Hex("#0E1426"), Hex("#121A30"),
                Hex("#3C4B7A"), 1.5f, 0f);
            Ring = RoundRect(32, 15.5f, Hex("#0E1426"), Hex("#121A30"),
                Hex("#4A5E9A"), 1.8f, 0f);
            Dot = RoundRect(32, 15.5f, Hex("#5BC0FF"), Hex("#3A8FE0"),
                Hex("#5BC0FF"), 0f, 0.2f);
            // Both fill colours are fully transparent, so Focus is only a 3-pixel outline in the
            // accent blue.
            Focus = RoundRect(48, 12f, new Color(0, 0, 0, 0), new Color(0, 0, 0, 0),
                Hex("#5BC0FF"), 3f, 0f);
            MenuBar = Gradient(new Color(0.05f, 0.07f, 0.14f, 0.92f),
                new Color(0.07f, 0.09f, 0.18f, 0.92f));
            MenuHot = RoundRect(32, 6f, Hex("#3A5BB0"), Hex("#2F4C96"),
                Hex("#3A5BB0"), 0f, 0f);
            Pill = RoundRect(48, 22f, new Color(0.08f, 0.11f, 0.22f, 0.85f),
                new Color(0.06f, 0.08f, 0.17f, 0.85f), new Color(0.35f, 0.45f, 0.75f, 0.6f),
                1.5f, 0.05f);

            Mine = MakeMine();
            Flag = MakeFlag();
            Blossom = MakeBlossom();
            Clock = MakeClock();
            Cross = MakeCross();
            Flash = MakeFlash();
            Logo = MakeLogo();
        }

        static Palette MakeBoard(string name, string bgT, string bgB,
            string hT, string hB, string hovT, string hovB, string pressed,
            string rev, string revEdge, string accent, string glow)
        {
            var p = new Palette
            {
                name = name,
                bgTop = Hex(bgT), bgBottom = Hex(bgB),
                hiddenTop = Hex(hT), hiddenBottom = Hex(hB),
                hoverTop = Hex(hovT), hoverBottom = Hex(hovB),
                pressed = Hex(pressed),
                revealed = Hex(rev), revealedEdge = Hex(revEdge),
                accent = Hex(accent), glow = Hex(glow),
            };
            // The hidden-tile outline is not passed in; it is derived as the hidden bottom colour
            // moved 35% toward black.
            p.hiddenEdge = Color.Lerp(p.hiddenBottom, Color.black, 0.35f);
            p.bg = Gradient(p.bgTop, p.bgBottom);
            p.tileHidden = RoundRect(64, 12f, p.hiddenTop, p.hiddenBottom, p.hiddenEdge, 2f, 0.28f);
            p.tileHover = RoundRect(64, 12f, p.hoverTop, p.hoverBottom,
                Color.Lerp(p.hoverBottom, Color.white, 0.3f), 2f, 0.32f);
            // The pressed tile fades from the pressed colour to halfway toward the revealed colour
            // and uses the revealed edge.
            p.tilePressed = RoundRect(64, 12f, p.pressed,
                Color.Lerp(p.pressed, p.revealed, 0.5f), p.revealedEdge, 2f, 0f);
            p.tileRevealed = RoundRect(64, 10f, Color.Lerp(p.revealed, Color.white, 0.03f),
                p.revealed, p.revealedEdge, 1.5f, 0f);
            return p;
        }

        public static void BuildStyles()
        {
            // Label is the first style assigned below, so once it is non-null all styles exist and
            // repeat calls return without rebuilding.
            if (Label != null) return;
            // The font names are tried in order as OS fonts, with 16 as the base size; each style
            // below sets its own fontSize.
            Ui = Font.CreateDynamicFontFromOSFont(new[] { "Segoe UI", "Segoe UI Variable Text", "Arial" }, 16);

            Label = new GUIStyle { font = Ui, fontSize = 15, wordWrap = true, richText = true };
            Label.normal.textColor = Text;
            LabelBold = new GUIStyle(Label) { fontStyle = FontStyle.Bold };
            LabelSmall = new GUIStyle(Label) { fontSize = 13 }; LabelSmall.normal.textColor = SubText;
            LabelCenter = new GUIStyle(Label) { alignment = TextAnchor.MiddleCenter };
            Title = new GUIStyle(Label) { fontSize = 21, fontStyle = FontStyle.Bold, wordWrap = false };
            Big = new GUIStyle(Label) { fontSize = 30, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, wordWrap = false };
            Number = new GUIStyle(Label) { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, wordWrap = false };

            // The 12-pixel border makes IMGUI stretch only the centre of the 48-pixel button
            // textures and keeps their 10-pixel rounded corners intact.
            ButtonStyle = new GUIStyle
            {
                font = Ui, fontSize = 15, alignment = TextAnchor.MiddleCenter,
                border = new RectOffset(12, 12, 12, 12),
                padding = new RectOffset(10, 10, 4, 4),
                wordWrap = false, clipping = TextClipping.Clip,
            };
            ButtonStyle.normal.background = Button; ButtonStyle.normal.textColor = Text;
            ButtonStyle.hover.background = ButtonHover; ButtonStyle.hover.textColor = Color.white;
            ButtonStyle.active.background = ButtonDown; ButtonStyle.active.textColor = Text;

            MenuItem = new GUIStyle(Label) { alignment = TextAnchor.MiddleLeft, wordWrap = false, padding = new RectOffset(12, 12, 0, 0) };
            Hud = new GUIStyle(Label) { fontSize = 22, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, wordWrap = false };
            Tip = new GUIStyle(Label) { fontSize = 14 };
            // The 8-pixel border plays the same nine-slice role for the 32-pixel Field texture,
            // whose corner radius is 6.
            FieldStyle = new GUIStyle(Label) { alignment = TextAnchor.MiddleCenter, border = new RectOffset(8, 8, 8, 8), wordWrap = false };
            FieldStyle.normal.background = Field;
        }

        // ---------------- Low-level texture painting ----------------

        public static Texture2D Solid(Color c)
        {
            // A 1x1 texture that IMGUI stretches over any rect. DontSave keeps the runtime texture
            // out of saved scene data.
            var t = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            t.SetPixel(0, 0, c); t.Apply();
            t.hideFlags = HideFlags.DontSave;
            return t;
        }

        public static Texture2D Gradient(Color top, Color bottom)
        {
            // Two columns by 128 rows. Clamp stops bilinear filtering from blending the top and
            // bottom rows into each other.
            var t = new Texture2D(2, 128, TextureFormat.RGBA32, false);
            t.wrapMode = TextureWrapMode.Clamp; t.filterMode = FilterMode.Bilinear;
            for (int y = 0; y < 128; y++)
            {
                // Texture row 0 is the bottom in Unity, so y=0 gets the bottom colour and y=127
                // the top.
                var c = Color.Lerp(bottom, top, y / 127f);
                t.SetPixel(0, y, c); t.SetPixel(1, y, c);
            }
            t.Apply();
            return t;
        }

        /// <summary>
        /// Calls f once per pixel at the pixel centre and stores the returned colour. Mipmaps are
        /// generated, so the shapes stay smooth when drawn smaller.
        /// </summary>
        static Texture2D Paint(int s, System.Func<float, float, Color> f)
        {
            var t = new Texture2D(s, s, TextureFormat.RGBA32, true);
            t.wrapMode = TextureWrapMode.Clamp; t.filterMode = FilterMode.Trilinear;
            var px = new Color[s * s];
            for (int y = 0; y < s; y++)
                for (int x = 0; x < s; x++)
                    px[y * s + x] = f(x + 0.5f, (s - (y + 0.5f)));
            t.SetPixels(px); t.Apply(true);
            return t;
        }

        /// <summary>
        /// Turns a signed distance into pixel coverage over a one-pixel ramp: d=-0.5 or less gives
        /// 1, d=0 on the outline gives 0.5, d=0.5 or more gives 0.
        /// </summary>
        static float Cov(float d) { return Mathf.Clamp01(0.5f - d); }

        /// <summary>
        /// Source-over compositing of non-premultiplied colours, with a scaling the source alpha.
        /// Example: dst transparent, src alpha 1, a=0.5 gives sa=0.5 and oa=0.5, and the colour
        /// divides back to src, so only alpha is reduced.
        /// </summary>
        static Color Over(Color dst, Color src, float a)
        {
            float sa = src.a * a;
            float oa = sa + dst.a * (1 - sa);
            // A result with near-zero alpha returns transparent black instead of dividing by oa.
            if (oa <= 0.0001f) return new Color(0, 0, 0, 0);
            var sc = new Vector3(src.r, src.g, src.b) * sa + new Vector3(dst.r, dst.g, dst.b) * dst.a * (1 - sa);
            sc /= oa;
            return new Color(sc.x, sc.y, sc.z, oa);
        }

        static float SdRoundBox(float px, float py, float hw, float hh, float r)
        {
            // Rounded box centred on the origin with half-sizes hw, hh and corner radius r;
            // negative inside. Example: hw=hh=31, r=12 at the origin gives qx=qy=-19, so the
            // result is -19-12=-31, the distance to the nearest side.
            float qx = Mathf.Abs(px) - hw + r, qy = Mathf.Abs(py) - hh + r;
            float ax = Mathf.Max(qx, 0), ay = Mathf.Max(qy, 0);
            return Mathf.Sqrt(ax * ax + ay * ay) + Mathf.Min(Mathf.Max(qx, qy), 0) - r;
        }
        static float SdCircle(float px, float py, float cx, float cy, float r)
        { float dx = px - cx, dy = py - cy; return Mathf.Sqrt(dx * dx + dy * dy) - r; }
        static float SdSeg(float px, float py, float ax, float ay, float bx, float by, float r)
        {
            float pax = px - ax, pay = py - ay, bax = bx - ax, bay = by - ay;
            // h is the projection of p onto the segment clamped to 0..1, so points past either end
            // measure to that endpoint and the shape is a capsule of radius r.
            float h = Mathf.Clamp01((pax * bax + pay * bay) / (bax * bax + bay * bay));
            float dx = pax - bax * h, dy = pay - bay * h;
            return Mathf.Sqrt(dx * dx + dy * dy) - r;
        }
        /// <summary>
        /// Returns the largest signed distance from p to the three edge lines. Inside, this equals
        /// minus the distance to the nearest edge; outside near a corner it can be smaller than the
        /// true distance. Vertex winding does not matter.
        /// </summary>
        static float SdTri(float px, float py, Vector2 a, Vector2 b, Vector2 c)
        {
            float d = float.MinValue;
            Vector2[] v = { a, b, c };
            Vector2 center = (a + b + c) / 3f;
            Vector2 p = new Vector2(px, py);
            for (int i = 0; i < 3; i++)
            {
                var v0 = v[i]; var v1 = v[(i + 1) % 3];
                var n = (v1 - v0).normalized;
                var outward = new Vector2(n.y, -n.x);
                // ensure outward
                if (Vector2.Dot(center - v0, outward) > 0) outward = -outward;
                d = Mathf.Max(d, Vector2.Dot(p - v0, outward));
            }
            return d;
        }

        public static Texture2D RoundRect(int s, float r, Color top, Color bottom, Color edge, float edgeW, float shine)
        {
            // The box half-size is h-1, which leaves a one-pixel margin so the antialiased outline
            // is not cut off at the texture border.
            float h = s / 2f;
            return Paint(s, (x, y) =>
            {
                float d = SdRoundBox(x - h, y - h, h - 1, h - 1, r);
                // Because Paint's y runs top-down, the fill goes from top at the upper edge to
                // bottom at the lower edge.
                var c = Color.Lerp(top, bottom, y / s);
                // Shine lightens only the upper 45% of the tile, fading to nothing at that line.
                // With s=64 and shine 0.28, the top pixel row blends about 0.165 toward white.
                if (shine > 0f && y < s * 0.45f)
                    c = Color.Lerp(c, Color.white, shine * (1f - y / (s * 0.45f)) * 0.6f);
                Color o = new Color(0, 0, 0, 0);
                o = Over(o, c, Cov(d));
                if (edgeW > 0f)
                    o = Over(o, edge, Cov(d) * Mathf.Clamp01(d + edgeW + 0.5f));
                return o;
            });
        }

        // ---------------- Neon motifs ----------------

        static Texture2D MakeMine()
        {
            var spike = Hex("#B8C2DE");
            var rim = Hex("#FF5A6E");
            var top = Hex("#7A86A8");
            var bottom = Hex("#343C58");
            return Paint(64, (x, y) =>
            {
                Color o = new Color(0, 0, 0, 0);
                // spikes
                float minD = float.MaxValue;
                // Eight spikes 45 degrees apart, each a capsule 25 pixels long and 3 thick from
                // the centre (32,32). The minimum of their distances unions them.
                for (int i = 0; i < 8; i++)
                {
                    float a = i * Mathf.PI / 4f;
                    minD = Mathf.Min(minD, SdSeg(x, y, 32, 32, 32 + Mathf.Cos(a) * 25f, 32 + Mathf.Sin(a) * 25f, 3f));
                }
                o = Over(o, spike, Cov(minD));
                // body
                float bd = SdCircle(x, y, 32, 32, 16f);
                // The rim colour fills the full 16-pixel body. The gradient body drawn next uses a
                // circle 2.5 pixels smaller, which leaves a 2.5-pixel red ring.
                o = Over(o, rim, Cov(bd));
                // The body shades from top at y=18 to bottom at y=46, roughly the circle's
                // vertical extent.
                o = Over(o, Color.Lerp(top, bottom, Mathf.Clamp01((y - 18f) / 28f)), Cov(bd + 2.5f));
                // highlight
                o = Over(o, new Color(1, 1, 1, 0.85f), Cov(SdCircle(x, y, 26, 26, 3.5f)));
                return o;
            });
        }

        static Texture2D MakeFlag()
        {
            var cloth = Hex("#FF4D6D");
            var cloth2 = Hex("#FF8FA3");
            var pole = Hex("#E8EDF7");
            return Paint(64, (x, y) =>
            {
                Color o = new Color(0, 0, 0, 0);
                // Pole from y=12 down to y=50. The foot below is a flat rounded box centred at
                // (28,52), 26 wide and 6 tall.
                float pd = SdSeg(x, y, 24, 12, 24, 50, 2.2f);
                o = Over(o, pole, Cov(pd));
                float foot = SdRoundBox(x - 28, y - 52, 13f, 3f, 3f);
                o = Over(o, pole, Cov(foot));
                float cd = SdTri(x, y, new Vector2(26, 11), new Vector2(50, 21), new Vector2(26, 32));
                // The cloth gradient spans the triangle's height from y=11 to y=32, light at the
                // top.
                o = Over(o, Color.Lerp(cloth2, cloth, (y - 11f) / 21f), Cov(cd));
                return o;
            });
        }

        static Texture2D MakeBlossom()
        {
            var petal = Hex("#FF8CC6");
            var petalIn = Hex("#FFD1E8");
            var mid = Hex("#FFD54F");
            return Paint(64, (x, y) =>
            {
                Color o = new Color(0, 0, 0, 0);
                float minD = float.MaxValue;
                for (int i = 0; i < 5; i++)
                {
                    // Starting at -90 degrees puts the first petal above the centre in top-down
                    // coordinates, at (32,20); the others follow every 72 degrees.
                    float a = -Mathf.PI / 2 + i * Mathf.PI * 2 / 5f;
                    minD = Mathf.Min(minD, SdCircle(x, y, 32 + Mathf.Cos(a) * 12f, 32 + Mathf.Sin(a) * 12f, 10f));
                }
                float dist = Mathf.Sqrt((x - 32) * (x - 32) + (y - 32) * (y - 32));
                // Petal colour runs from the light inner tone at the centre to the outer tone at
                // distance 22.
                o = Over(o, Color.Lerp(petalIn, petal, Mathf.Clamp01(dist / 22f)), Cov(minD));
                o = Over(o, mid, Cov(SdCircle(x, y, 32, 32, 7f)));
                return o;
            });
        }

        static Texture2D MakeClock()
        {
            var ring = Hex("#8FD3FF");
            return Paint(64, (x, y) =>
            {
                Color o = new Color(0, 0, 0, 0);
                // Taking the absolute distance and subtracting 3 turns the 22-pixel circle into a
                // ring 6 pixels wide.
                float rd = Mathf.Abs(SdCircle(x, y, 32, 32, 22f)) - 3f;
                o = Over(o, ring, Cov(rd));
                // One hand points straight up to y=17; the next points down and right to (42,38).
                o = Over(o, ring, Cov(SdSeg(x, y, 32, 32, 32, 17, 2.6f)));
                o = Over(o, ring, Cov(SdSeg(x, y, 32, 32, 42, 38, 2.6f)));
                return o;
            });
        }

        static Texture2D MakeCross()
        {
            var red = Hex("#FF3B5C");
            return Paint(64, (x, y) =>
            {
                Color o = new Color(0, 0, 0, 0);
                // The minimum of the two diagonal capsules is their union, forming an X.
                float d = Mathf.Min(SdSeg(x, y, 14, 14, 50, 50, 3.5f), SdSeg(x, y, 50, 14, 14, 50, 3.5f));
                o = Over(o, red, Cov(d));
                return o;
            });
        }

        static Texture2D MakeFlash()
        {
            return Paint(64, (x, y) =>
            {
                // d is the distance from the centre divided by 32, so the glow reaches zero at the
                // texture edge.
                float d = Mathf.Sqrt((x - 32) * (x - 32) + (y - 32) * (y - 32)) / 32f;
                float a = Mathf.Clamp01(1f - d);
                // Alpha falls off as the square of a. At the centre the colour is (1, 1, 0.85, 1);
                // toward the rim it shifts to orange as it fades out.
                return new Color(1f, 0.75f + 0.25f * a, 0.35f + 0.5f * a, a * a);
            });
        }

        // The 3000 emblem: turquoise→violet hexagon with a mine at its heart.
        static Texture2D MakeLogo()
        {
            return MakeLogo(128);
        }

        static Texture2D MakeLogo(int size)
        {
            var c1 = Hex("#5BC0FF");
            var c2 = Hex("#7B5CFF");
            float k = size / 128f;   // geometry authored at 128px
            return Paint(size, (sx, sy) =>
            {
                // Pixel coordinates are divided by k, so every constant below stays in the
                // 128-pixel layout whatever the texture size.
                float x = sx / k, y = sy / k;   // work in 128px space
                Color o = new Color(0, 0, 0, 0);
                // hexagon
                float dx = Mathf.Abs(x - 64), dy = Mathf.Abs(y - 64);
                // 0.866 and 0.5 are cos and sin of 30 degrees. Taking the larger of that slanted
                // distance and dy gives a hexagon with flat top and bottom whose centre-to-side
                // distance is 54.
                float hx = Mathf.Max(dx * 0.866f + dy * 0.5f, dy) - 54f;
                o = Over(o, Color.Lerp(c1, c2, y / 128f), Cov(hx));
                // The gloss uses the hexagon shrunk by 6 pixels. Its strength is full above y=20
                // and fades to zero at y=70, so only the upper part is lightened.
                o = Over(o, new Color(1, 1, 1, 0.18f), Cov(hx + 6f) * Mathf.Clamp01((70f - y) / 50f));
                // spokes + core
                float sp = float.MaxValue;
                for (int i = 0; i < 8; i++)
                {
                    float a = i * Mathf.PI / 4f;
                    // Eight dark spokes of length 34 and a dark core of radius 22 form the mine;
                    // the white dot at (56,56) is its highlight.
                    sp = Mathf.Min(sp, SdSeg(x, y, 64, 64, 64 + Mathf.Cos(a) * 34, 64 + Mathf.Sin(a) * 34, 4f));
                }
                o = Over(o, Hex("#0E1426"), Cov(sp));
                o = Over(o, Hex("#0E1426"), Cov(SdCircle(x, y, 64, 64, 22f)));
                o = Over(o, new Color(1, 1, 1, 0.9f), Cov(SdCircle(x, y, 56, 56, 6f)));
                return o;
            });
        }

        public static Texture2D LogoForIcon()
        {
            // At 256 pixels k is 2, so the same geometry is painted at double resolution.
            return MakeLogo(256);
        }
    }
}
