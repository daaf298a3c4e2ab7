// Stand-in for the Security Center SDK's H.264 streams (no native codec here): encodes a picture as an
// H.264 Baseline IDR picture whose macroblocks are all I_PCM (raw 4:2:0 samples), which any H.264
// decoder can decode. Output is Annex B: start code + NAL unit.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Lantedor.Sdk.Media
{
    internal static class H264PcmEncoder
    {
        private static readonly byte[] StartCode = { 0, 0, 0, 1 };

        /// <summary>SPS and PPS for a picture of this size, each after a start code.</summary>
        public static byte[] ParameterSets(int width, int height)
        {
            int widthInMbs = (width + 15) / 16, heightInMbs = (height + 15) / 16;
            var sps = new BitWriter();
            sps.Write(66, 8);            // profile_idc: Baseline
            sps.Write(0xC0, 8);          // constraint_set0/1 flags
            sps.Write(40, 8);            // level_idc 4.0
            sps.WriteUe(0);              // seq_parameter_set_id
            sps.WriteUe(0);              // log2_max_frame_num_minus4
            sps.WriteUe(2);              // pic_order_cnt_type
            sps.WriteUe(0);              // max_num_ref_frames
            sps.Write(0, 1);             // gaps_in_frame_num_value_allowed_flag
            sps.WriteUe(widthInMbs - 1);
            sps.WriteUe(heightInMbs - 1);
            sps.Write(1, 1);             // frame_mbs_only_flag
            sps.Write(1, 1);             // direct_8x8_inference_flag
            bool crop = widthInMbs * 16 != width || heightInMbs * 16 != height;
            sps.Write(crop ? 1 : 0, 1);
            if (crop)
            {
                sps.WriteUe(0);
                sps.WriteUe((widthInMbs * 16 - width) / 2);
                sps.WriteUe(0);
                sps.WriteUe((heightInMbs * 16 - height) / 2);
            }
            sps.Write(0, 1);             // vui_parameters_present_flag
            sps.WriteTrailingBits();

            var pps = new BitWriter();
            pps.WriteUe(0);              // pic_parameter_set_id
            pps.WriteUe(0);              // seq_parameter_set_id
            pps.Write(0, 1);             // entropy_coding_mode_flag: CAVLC
            pps.Write(0, 1);             // bottom_field_pic_order_in_frame_present_flag
            pps.WriteUe(0);              // num_slice_groups_minus1
            pps.WriteUe(0);              // num_ref_idx_l0_default_active_minus1
            pps.WriteUe(0);              // num_ref_idx_l1_default_active_minus1
            pps.Write(0, 1);             // weighted_pred_flag
            pps.Write(0, 2);             // weighted_bipred_idc
            pps.WriteSe(0);              // pic_init_qp_minus26
            pps.WriteSe(0);              // pic_init_qs_minus26
            pps.WriteSe(0);              // chroma_qp_index_offset
            pps.Write(1, 1);             // deblocking_filter_control_present_flag
            pps.Write(0, 1);             // constrained_intra_pred_flag
            pps.Write(0, 1);             // redundant_pic_cnt_present_flag
            pps.WriteTrailingBits();

            var result = new List<byte>();
            AppendNal(result, 0x67, sps.ToArray());
            AppendNal(result, 0x68, pps.ToArray());
            return result.ToArray();
        }

        /// <summary>One IDR picture (a single slice of I_PCM macroblocks) after a start code.</summary>
        public static byte[] EncodeIdr(Bitmap bitmap, int idrPictureId)
        {
            int width = bitmap.Width, height = bitmap.Height;
            int widthInMbs = (width + 15) / 16, heightInMbs = (height + 15) / 16;
            byte[] rgb = ReadPixels(bitmap);
            int stride = width * 3;

            var slice = new BitWriter();
            slice.WriteUe(0);                 // first_mb_in_slice
            slice.WriteUe(7);                 // slice_type: I (all slices)
            slice.WriteUe(0);                 // pic_parameter_set_id
            slice.Write(0, 4);                // frame_num
            slice.WriteUe(idrPictureId & 0xffff);
            slice.Write(0, 1);                // no_output_of_prior_pics_flag
            slice.Write(0, 1);                // long_term_reference_flag
            slice.WriteSe(0);                 // slice_qp_delta
            slice.WriteUe(1);                 // disable_deblocking_filter_idc
            var luma = new byte[256];
            var cb = new byte[64];
            var cr = new byte[64];
            for (int mbY = 0; mbY < heightInMbs; mbY++)
            {
                for (int mbX = 0; mbX < widthInMbs; mbX++)
                {
                    for (int y = 0; y < 16; y++)
                    {
                        for (int x = 0; x < 16; x++)
                        {
                            int r, g, b;
                            Pixel(rgb, stride, width, height, mbX * 16 + x, mbY * 16 + y, out r, out g, out b);
                            luma[y * 16 + x] = Sample(16 + (66 * r + 129 * g + 25 * b + 128) / 256);
                        }
                    }
                    for (int y = 0; y < 8; y++)
                    {
                        for (int x = 0; x < 8; x++)
                        {
                            int r = 0, g = 0, b = 0;
                            for (int k = 0; k < 4; k++)
                            {
                                int pr, pg, pb;
                                Pixel(rgb, stride, width, height, mbX * 16 + x * 2 + (k & 1), mbY * 16 + y * 2 + (k >> 1), out pr, out pg, out pb);
                                r += pr; g += pg; b += pb;
                            }
                            r /= 4; g /= 4; b /= 4;
                            cb[y * 8 + x] = Sample(128 + (-38 * r - 74 * g + 112 * b + 128) / 256);
                            cr[y * 8 + x] = Sample(128 + (112 * r - 94 * g - 18 * b + 128) / 256);
                        }
                    }
                    slice.WriteUe(25);        // mb_type: I_PCM
                    slice.AlignWithZeros();   // pcm_alignment_zero_bit
                    slice.WriteBytes(luma);
                    slice.WriteBytes(cb);
                    slice.WriteBytes(cr);
                }
            }
            slice.WriteTrailingBits();
            var result = new List<byte>();
            AppendNal(result, 0x65, slice.ToArray());
            return result.ToArray();
        }

        private static byte Sample(int value)
        {
            return (byte)Math.Max(1, Math.Min(254, value));
        }

        private static void Pixel(byte[] rgb, int stride, int width, int height, int x, int y, out int r, out int g, out int b)
        {
            x = Math.Min(x, width - 1);
            y = Math.Min(y, height - 1);
            int offset = y * stride + x * 3;
            b = rgb[offset];
            g = rgb[offset + 1];
            r = rgb[offset + 2];
        }

        private static byte[] ReadPixels(Bitmap bitmap)
        {
            var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                int rowBytes = bitmap.Width * 3;
                var pixels = new byte[rowBytes * bitmap.Height];
                for (int y = 0; y < bitmap.Height; y++)
                {
                    Marshal.Copy(IntPtr.Add(data.Scan0, y * data.Stride), pixels, y * rowBytes, rowBytes);
                }
                return pixels;
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>Appends start code, NAL header and payload with emulation prevention bytes.</summary>
        private static void AppendNal(List<byte> output, byte header, byte[] payload)
        {
            output.AddRange(StartCode);
            output.Add(header);
            int zeros = 0;
            foreach (byte value in payload)
            {
                if (zeros == 2 && value <= 3)
                {
                    output.Add(3);
                    zeros = 0;
                }
                output.Add(value);
                zeros = value == 0 ? zeros + 1 : 0;
            }
        }

        private sealed class BitWriter
        {
            private readonly List<byte> m_bytes = new List<byte>();
            private int m_current;
            private int m_bits;

            public void Write(int value, int count)
            {
                for (int i = count - 1; i >= 0; i--)
                {
                    m_current = (m_current << 1) | ((value >> i) & 1);
                    if (++m_bits == 8)
                    {
                        m_bytes.Add((byte)m_current);
                        m_current = 0;
                        m_bits = 0;
                    }
                }
            }

            public void WriteUe(int value)
            {
                int codeNum = value + 1;
                int length = 0;
                while ((codeNum >> length) > 1)
                {
                    length++;
                }
                Write(0, length);
                Write(codeNum, length + 1);
            }

            public void WriteSe(int value)
            {
                WriteUe(value <= 0 ? -2 * value : 2 * value - 1);
            }

            public void AlignWithZeros()
            {
                while (m_bits != 0)
                {
                    Write(0, 1);
                }
            }

            public void WriteBytes(byte[] values)
            {
                foreach (byte value in values)
                {
                    m_bytes.Add(value);
                }
            }

            public void WriteTrailingBits()
            {
                Write(1, 1);
                AlignWithZeros();
            }

            public byte[] ToArray()
            {
                return m_bytes.ToArray();
            }
        }
    }
}
