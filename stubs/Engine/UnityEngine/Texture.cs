// Stand-in for the engine's Texture, Texture2D and RenderTexture: pixel buffers in memory (no GPU); ReadPixels copies
// from the active RenderTexture and EncodeToPNG writes a real PNG file image.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField] private int m_width;
        [SerializeField] private int m_height;
        [SerializeField] internal Color32[] pixels = new Color32[0];

        internal Texture(int _width, int _height)
        {
            m_width = _width;
            m_height = _height;
            pixels = new Color32[_width * _height];
        }

        public virtual int width { get { return m_width; } }
        public virtual int height { get { return m_height; } }

        internal void Fill(Color32 _colour)
        {
            for (int i = 0; i < pixels.Length; i++) pixels[i] = _colour;
        }
    }

    /// <summary>Pixels are stored row by row from the bottom-left corner, as in the engine.</summary>
    public class Texture2D : Texture
    {
        [SerializeField] private TextureFormat m_format;

        /// <summary>
        /// mipChain is ignored and no mip levels are kept, whereas the engine builds a full mip
        /// chain when it is true.
        /// </summary>
        public Texture2D(int _width, int _height, TextureFormat _textureFormat, bool mipChain) : base(_width, _height)
        {
            m_format = _textureFormat;
        }

        public TextureFormat format { get { return m_format; } }

        public Color32[] GetPixels32() { return (Color32[])pixels.Clone(); }

        public void SetPixels32(Color32[] _colors)
        {
            if (_colors.Length != pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            Array.Copy(_colors, pixels, pixels.Length);
        }

        /// <summary>Uploads to the GPU in the engine; here the pixels are already where they are read.</summary>
        public void Apply() { }

        /// <summary>Copies a block of the active RenderTexture (or of the blank screen when none is active) to (destX, destY).</summary>
        public void ReadPixels(Rect _source, int _destX, int _destY, bool _recalculateMipMaps)
        {
            RenderTexture active = RenderTexture.active;
            int sourceWidth = active == null ? Screen.width : active.width;
            int sourceHeight = active == null ? Screen.height : active.height;
            int left = (int)_source.x, bottom = (int)_source.y;
            for (int y = 0; y < (int)_source.height; y++)
            {
                for (int x = 0; x < (int)_source.width; x++)
                {
                    int fromX = left + x, fromY = bottom + y, toX = _destX + x, toY = _destY + y;
                    // Pixels that fall outside the source or this texture are skipped silently
                    // here, whereas the engine reports reading out of bounds as an error.
                    if (fromX < 0 || fromY < 0 || fromX >= sourceWidth || fromY >= sourceHeight) continue;
                    if (toX < 0 || toY < 0 || toX >= width || toY >= height) continue;
                    pixels[toY * width + toX] = active == null ? ScreenCapture.blank : active.pixels[fromY * sourceWidth + fromX];
                }
            }
        }

        /// <summary>An 8-bit RGBA PNG (IHDR, one zlib IDAT, IEND), rows written top first.</summary>
        public byte[] EncodeToPNG()
        {
            byte[] raw = new byte[height * (width * 4 + 1)];
            int at = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                raw[at++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color32 pixel = pixels[y * width + x];
                    raw[at++] = pixel.r;
                    raw[at++] = pixel.g;
                    raw[at++] = pixel.b;
                    raw[at++] = pixel.a;
                }
            }
            using (MemoryStream png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                byte[] header = new byte[13];
                WriteBigEndian(header, 0, (uint)width);
                WriteBigEndian(header, 4, (uint)height);
                header[8] = 8;
                header[9] = 6;
                WriteChunk(png, "IHDR", header);
                using (MemoryStream compressed = new MemoryStream())
                {
                    using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                    {
                        zlib.Write(raw, 0, raw.Length);
                    }
                    WriteChunk(png, "IDAT", compressed.ToArray());
                }
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteChunk(Stream _stream, string _type, byte[] _data)
        {
            byte[] typeAndData = new byte[4 + _data.Length];
            Encoding.ASCII.GetBytes(_type, 0, 4, typeAndData, 0);
            Array.Copy(_data, 0, typeAndData, 4, _data.Length);
            byte[] word = new byte[4];
            WriteBigEndian(word, 0, (uint)_data.Length);
            _stream.Write(word, 0, 4);
            _stream.Write(typeAndData, 0, typeAndData.Length);
            WriteBigEndian(word, 0, Crc32(typeAndData));
            _stream.Write(word, 0, 4);
        }

        private static void WriteBigEndian(byte[] _buffer, int _offset, uint _value)
        {
            _buffer[_offset] = (byte)(_value >> 24);
            _buffer[_offset + 1] = (byte)(_value >> 16);
            _buffer[_offset + 2] = (byte)(_value >> 8);
            _buffer[_offset + 3] = (byte)_value;
        }

        private static uint Crc32(byte[] _data)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in _data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>The texture that ReadPixels reads from (null: the screen).</summary>
        public static RenderTexture active { get; set; }

        /// <summary>
        /// _depth is ignored and no depth buffer is kept.
        /// </summary>
        public RenderTexture(int _width, int _height, int _depth) : base(_width, _height) { }
    }
}
