/*
 * Inspects raw H.264 Annex B byte streams and turns decoded YUV frames into bitmaps. The
 * start-code helpers locate 3- or 4-byte start codes and read NAL unit types; IsIFrame uses them
 * to test for an SPS, PPS, IDR sequence. ReadSPS extracts the SPS payload, and ParseSPS walks it
 * with a bit reader to compute the macroblock-aligned decode size and the cropped view size.
 * DrawBitmap uses those sizes to convert a planar 4:2:0 frame to RGB. The bit reader keeps its
 * position and buffer in static fields shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using DTPlusCameraCommon.Common.Log;

namespace DTPlusCameraCommon.H264
{
    class H264Util
    {
        /// <summary>
        /// Returns the start-code length at startIndex: 4 for 00 00 00 01, 3 for 00 00 01, and 0
        /// otherwise. Reads up to four bytes from startIndex, so the caller must keep those in
        /// range.
        /// </summary>
        public static int CheckStartCode(byte[] data, int startIndex)
        {
            int retSize = 0;
            if((data[startIndex] == 0x00 && data[startIndex + 1] == 0x00 && data[startIndex + 2] == 0x00 && data[startIndex + 3] == 0x01))
            {
                retSize = 4;
            }
            else if(data[startIndex] == 0x00 && data[startIndex + 1] == 0x00 && data[startIndex + 2] == 0x01)
            {
                retSize = 3;
            }
            return retSize;
        }

        /// <summary>
        /// True only when the first three NAL units are types 7, 8 and 5 in that order (SPS, PPS,
        /// IDR slice). Each unit is found by scanning for the next start code after the previous
        /// one. A missing start code makes SearchStartCodePos throw InvalidDataException rather
        /// than this method returning false.
        /// </summary>
        public static bool IsIFrame(byte[] data)
        {
            int searchIndex = 0;

            int startPos = H264Util.SearchStartCodePos(data, searchIndex);
            // Skipping past the start code makes the next search find the following NAL unit
            // instead of this one again.
            searchIndex = startPos + H264Util.CheckStartCode(data, startPos);
            if(!H264Util.CheckNALUType(data, 7, startPos))
            {
                return false;
            }

            startPos = H264Util.SearchStartCodePos(data, searchIndex);
            searchIndex = startPos + H264Util.CheckStartCode(data, startPos);
            if (!H264Util.CheckNALUType(data, 8, startPos))
            {
                return false;
            }

            startPos = H264Util.SearchStartCodePos(data, searchIndex);
            searchIndex = startPos + H264Util.CheckStartCode(data, startPos);
            if (!H264Util.CheckNALUType(data, 5, startPos))
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// The NAL type is the low five bits of the byte after the start code. For example, header
        /// 0x67 gives 0x67 &amp; 0x1f = 7 (SPS) and 0x65 gives 5 (IDR). With no start code at
        /// startIndex, the byte at startIndex itself is tested.
        /// </summary>
        public static bool CheckNALUType(byte[] data, int targetNALType, int startIndex)
        {
            bool retVal = false;
            int countSize = CheckStartCode(data, startIndex) + startIndex;

            if((data[countSize] & 0x1f) == targetNALType)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>スタートコードの位置を特定する</summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int SearchStartCodePos(byte[] data, int startIndex)
        {
            // Returns the index of the first 3- or 4-byte start code at or after startIndex, since
            // retVal advances in step with i. The 4-byte test is tried only when a fourth byte
            // exists. If none is found, retVal ends at Length - 2 and InvalidDataException is
            // thrown; for a 10-byte array the loop stops at i = 8 with retVal 8.
            int retVal = startIndex;

            for (int i = startIndex; i + 2 < data.Length; ++i)
            {
                if ((i + 3 < data.Length && data[i] == 0x00 && data[i + 1] == 0x00 && data[i + 2] == 0x00 && data[i + 3] == 0x01) || (data[i] == 0x00 && data[i + 1] == 0x00 && data[i + 2] == 0x01))
                {
                    break;
                }
                ++retVal;
            }
            if (data.Length <= retVal + 2)
            {
                throw new System.IO.InvalidDataException();
            }
            return retVal;
        }

        public static Bitmap DrawBitmap(byte[] data_, int decWidth_, int decHeight_, int viewWidth_, int viewHeight_)
        {
            // The bitmap has the view size. The decode size is used only to index the source
            // planes, so rows and columns beyond the view size are skipped.
            var retBitmap = new Bitmap(viewWidth_, viewHeight_);

            BitmapUtil bmpP = new BitmapUtil(retBitmap);
            // The Y plane fills the first decW × decH bytes, the U plane follows at pictureArea,
            // and the V plane starts a quarter of pictureArea later (I420 layout). For 1920×1088,
            // U starts at 2088960 and V at 2611200.
            int pictureArea = decWidth_ * decHeight_;

            // Rows are converted in parallel, each iteration writing only its own row ny.
            // EndAccess is called only after every row has finished.
            Parallel.For(0, viewHeight_, (ny) =>
            {
                // Each chroma row serves two luma rows and is (decW + 1) / 2 bytes wide, so row ny
                // reads chroma row ny / 2. For example, ny = 5 with decW 1920 starts at
                // pictureArea + 960 × 2.
                int pictureCountY = pictureArea + ((decWidth_ + 1) / 2) * (ny / 2);

                for (int nx = 0; nx < viewWidth_; nx++)
                {                    
                    int Y = data_[ny * decWidth_ + nx];
                    // Each chroma sample covers two horizontal pixels, hence nx / 2.
                    int U = data_[pictureCountY + (nx / 2)];
                    int V = data_[pictureCountY + (pictureArea / 4) + (nx / 2)];

                    // Integer BT.601 limited-range conversion scaled by 256, with +128 for
                    // rounding. For Y = 235 and U = V = 128, R = (298 × 219 + 128) >> 8 = 255; Y =
                    // 16 gives 0.
                    byte R = OptimizeNum((298 * (Y - 16) + 409 * (V - 128) + 128) >> 8);
                    byte G = OptimizeNum((298 * (Y - 16) - 100 * (U - 128) - 208 * (V - 128) + 128) >> 8);
                    byte B = OptimizeNum((298 * (Y - 16) + 516 * (U - 128) + 128) >> 8);
                    
                    bmpP.SetPixel(nx, ny, B, G, R);
                }
            });
            bmpP.EndAccess();
            return retBitmap;
        }

        /// <summary> 
        /// 最適化された数値を返却する
        /// </summary>
        /// <param name="num_">入力値</param>
        /// <returns>出力値</returns>
        public static byte OptimizeNum(int num_)
        {            
            // Clamps to the byte range: 300 becomes 255, -5 becomes 0, and values from 0 to 255
            // pass unchanged.
            int retnum = num_;
            if(num_ > 255)
            {
                retnum = 255;
            }
            if(num_ < 0)
            {
                retnum = 0;
            }
            return (Byte)retnum;
        }


        //***********************************SPS用処理
        private static int m_nCurrentBit = 0;
        /// <summary>
        /// Buffer and bit cursor for the SPS reader. ParseSPS resets both, and every read helper
        /// advances the same static cursor, shared across all callers and threads.
        /// </summary>
        private static byte[] m_pStart;

        /// <summary>
        /// 1ビット進めて、進めた分を読みだす
        /// </summary>
        /// <returns></returns>
        private static uint ReadBit()
        {
            // Reads the most significant bit first. Bit 10 is byte 1 shifted right by 8 - 3 = 5,
            // which is the third bit from the top of that byte.
            int n = m_nCurrentBit / 8;
            int nOffset = m_nCurrentBit % 8 + 1;

            m_nCurrentBit++;
            return (uint)((m_pStart[n] >> (8 - nOffset)) & 0x01);
        }

        // フレームサイズ計算に必要なデータは最大16 bitなので、uint(32 bit)以下で計算する
        /// <summary>
        /// ビット配列を対象の長さ分読みだす
        /// </summary>
        /// <param name="n">対象のビットの長さ</param>
        /// <returns>対象のビットの長さ分から作られた値</returns>
        private static uint ReadBits(int n)
        {
            // Builds the value most significant bit first: reading 1, 0, 1 with n = 3 gives 4 + 0
            // + 1 = 5. The result fits the uint for n up to 32.
            uint r = 0;
            uint nj;
            int i;

            for (i = 0; i < n; i++)
            {
                nj = ReadBit() << (n - i - 1);
                r |= nj;
            }
            return r;
        }

        /// <summary>
        /// Uvlc(uev) 符号なし可変長符号で受け付ける
        /// </summary>
        /// <returns></returns>
        private static uint ReadExponentialGolombCode()
        {
            // Unsigned Exp-Golomb. Counts leading zero bits (capped at 32), consumes the
            // terminating 1, then reads that many bits and adds 2^r - 1. For bits 00111, r = 2,
            // the next two bits 11 give 3, and the result is 3 + 3 = 6; a lone 1 gives 0.
            int r = 0;

            while ((ReadBit() == 0) && (r < 32))
            {
                r++;
            }
            return (ReadBits(r) + (uint)((1 << r) - 1));
        }
        /// <summary>
        /// ExpGolomb 圧縮されたBitながして、数値を返す
        /// </summary>
        /// <returns></returns>
        private static uint ReadSE()
        {
            // Signed Exp-Golomb mapping: odd codes become positive and even codes negative, so 1 →
            // 1, 2 → -1, 3 → 2, 4 → -2. Under the default unchecked arithmetic, negative results
            // come back as large uint values, e.g. -2 as 4294967294.
            int rawValue = (int)ReadExponentialGolombCode();

            //偶数か奇数かを、符号化に変換して返す
            if (0 < (rawValue & 1))
            {
                rawValue = (rawValue + 1) / 2;
            }
            else
            {
                rawValue = -1 * (rawValue / 2);
            }
            
            return (uint)rawValue;
        }
        
        /// <summary>
        /// SPSの構造解析
        /// </summary>
        /// <param name="data_">解析したい対象の配列</param>
        public static SPSParam ParseSPS(byte[] data_)
        {
            // Parses the SPS payload that follows the NAL header byte, as ReadSPS returns it.
            // Fields are read in the standard order and those that don't affect frame size are
            // discarded; only the four sizes are returned.
            int profile_idc = 0;
            uint constraint_set0_flag = 0;
            uint constraint_set1_flag = 0;
            uint constraint_set2_flag = 0;
            uint constraint_set3_flag = 0;
            uint constraint_set4_flag = 0;
            uint constraint_set5_flag = 0;
            uint reserved_zero_2bits = 0;
            uint level_idc = 0;
            uint seq_parameter_set_id = 0;


            uint log2_max_frame_num_minus4;
            uint pic_order_cnt_type;
            uint max_num_ref_frames;
            uint gaps_in_frame_num_value_allowed_flag;

            uint pic_width_in_mbs_minus1;
            uint pic_height_in_map_units_minus1;
            uint frame_mbs_only_flag;

            uint decW;
            uint decH;
            uint W;
            uint H;

            uint separate_colour_plane_flag = 0;

            uint frame_crop_left_offset = 0;
            uint frame_crop_right_offset = 0;
            uint frame_crop_top_offset = 0;
            uint frame_crop_bottom_offset = 0;

            // Resets the shared cursor so each parse starts at bit 0 of data_.
            m_pStart = data_;
            m_nCurrentBit = 0;

            profile_idc = (int)ReadBits(8);
            LogUtil.Debug(string.Format("profile_idc:{0}", profile_idc));
            constraint_set0_flag = ReadBit();
            LogUtil.Debug(string.Format("constraint_set0_flag:{0}", constraint_set0_flag));
            constraint_set1_flag = ReadBit();
            LogUtil.Debug(string.Format("constraint_set1_flag:{0}", constraint_set1_flag));
            constraint_set2_flag = ReadBit();
            LogUtil.Debug(string.Format("constraint_set2_flag:{0}", constraint_set2_flag));
            constraint_set3_flag = ReadBit();
            LogUtil.Debug(string.Format("constraint_set3_flag:{0}", constraint_set3_flag));
            constraint_set4_flag = ReadBit();
            LogUtil.Debug(string.Format("constraint_set4_flag:{0}", constraint_set4_flag));
            constraint_set5_flag = ReadBit();
            LogUtil.Debug(string.Format("constraint_set5_flag:{0}", constraint_set5_flag));
            reserved_zero_2bits = ReadBits(2);
            LogUtil.Debug(string.Format("reserved_zero_2bits:{0}", reserved_zero_2bits));
            level_idc = ReadBits(8);
            LogUtil.Debug(string.Format("level_idc:{0}", level_idc));
            seq_parameter_set_id = ReadExponentialGolombCode();
            LogUtil.Debug(string.Format("seq_parameter_set_id:{0}", seq_parameter_set_id));
            // These high profiles carry chroma format, bit depths and scaling lists before
            // log2_max_frame_num. They must be consumed to keep the cursor aligned; other profiles
            // skip straight there.
            switch (profile_idc)
            {
                case 100:
                case 110:
                case 122:
                case 244:
                case 44:
                case 83:
                case 86:
                case 118:
                    {
                        // This reads chroma_format_idc; the value 3 (4:4:4) adds
                        // separate_colour_plane_flag.
                        if (ReadExponentialGolombCode() == 3)
                        {
                            separate_colour_plane_flag = ReadBit();
                        }

                        // Reads and discards bit_depth_luma_minus8 and bit_depth_chroma_minus8,
                        // then qpprime_y_zero_transform_bypass_flag.
                        ReadExponentialGolombCode();
                        ReadExponentialGolombCode();

                        ReadBit();
                        uint seq_scaling_matrix_present_flag = ReadBit();
                        if(seq_scaling_matrix_present_flag == 1)
                        {
                            int i = 0;
                            // Each present list is parsed only to advance the cursor. The first
                            // six lists have 16 entries and the last two have 64, and once
                            // nextScale becomes 0 the remaining entries read no bits.
                            for (i = 0; i < 8; i++)
                            {
                                uint seq_scaling_flist_present_flag = ReadBit();
                                if(seq_scaling_flist_present_flag == 1)
                                {
                                    int ScalingListSize = (i < 6) ? 16 : 64;
                                    uint lastScale = 8;
                                    uint nextScale = 8;
                                    for (int j = 0; j < ScalingListSize; ++j)
                                    {
                                        if (nextScale != 0)
                                        {
                                            uint delta_scale = ReadSE();
                                            // delta_scale may be a wrapped negative. Because 2^32
                                            // is a multiple of 256, the unsigned sum modulo 256
                                            // still equals the signed result: lastScale 8 with
                                            // delta -2 gives 6.
                                            nextScale = (lastScale + delta_scale + 256) % 256;

                                        }
                                        lastScale = nextScale == 0 ? lastScale : nextScale;
                                    }
                                }
                            }
                        }

                        break;
                    }
            }

            log2_max_frame_num_minus4 = ReadExponentialGolombCode();
            LogUtil.Debug(string.Format("log2_max_frame_num_minus4:{0}", log2_max_frame_num_minus4));
            pic_order_cnt_type = ReadExponentialGolombCode();
            LogUtil.Debug(string.Format("pic_order_cnt_type:{0}", pic_order_cnt_type));
            // Type 0 adds one field; type 1 adds a flag, two signed offsets and a counted list of
            // offsets; type 2 adds nothing.
            if (pic_order_cnt_type == 0)
            {
                uint log2_max_pic_order_cnt_lsb_minus4 = ReadExponentialGolombCode();
                LogUtil.Debug(string.Format("log2_max_pic_order_cnt_lsb_minus4:{0}", log2_max_pic_order_cnt_lsb_minus4));
            }
            else if (pic_order_cnt_type == 1)
            {
                uint delta_pic_order_always_zero_flag = ReadBit();
                ReadSE();
                ReadSE();
                uint num_ref_frames_in_pic_order_cnt_cycle = ReadExponentialGolombCode();

                for (int i = 0; i < num_ref_frames_in_pic_order_cnt_cycle; ++i)
                {
                    ReadSE();
                }
            }
            max_num_ref_frames = ReadExponentialGolombCode();
            LogUtil.Debug(string.Format("max_num_ref_frames:{0}", max_num_ref_frames));
            gaps_in_frame_num_value_allowed_flag = ReadBit();
            LogUtil.Debug(string.Format("gaps_in_frame_num_value_allowed_flag:{0}", gaps_in_frame_num_value_allowed_flag));
            
            pic_width_in_mbs_minus1 = ReadExponentialGolombCode();
            LogUtil.Debug(string.Format("pic_width_in_mbs_minus1:{0}", pic_width_in_mbs_minus1));
            pic_height_in_map_units_minus1 = ReadExponentialGolombCode();
            LogUtil.Debug(string.Format("pic_height_in_map_units_minus1:{0}", pic_height_in_map_units_minus1));

            frame_mbs_only_flag = ReadBit();
            LogUtil.Debug(string.Format("frame_mbs_only_flag:{0}", frame_mbs_only_flag));
            // mb_adaptive_frame_field_flag is present only when the stream may contain field
            // macroblocks.
            if (frame_mbs_only_flag == 0)
            {
                ReadBit();
            }
            // Reads and discards direct_8x8_inference_flag.
            ReadBit();

            uint frame_cropping_flag = ReadBit();
            // The crop offsets stay 0 when this flag is 0, so the view size then equals the decode
            // size.
            if (frame_cropping_flag == 1)
            {
                frame_crop_left_offset = ReadExponentialGolombCode();
                frame_crop_right_offset = ReadExponentialGolombCode();
                frame_crop_top_offset = ReadExponentialGolombCode();
                frame_crop_bottom_offset = ReadExponentialGolombCode();
            }

            // Reads vui_parameters_present_flag; nothing after it is parsed.
            ReadBit();

            //横幅
            decW = (pic_width_in_mbs_minus1 + 1) * 16;

            //高さ
            decH = (2 - frame_mbs_only_flag) * (pic_height_in_map_units_minus1 + 1) * 16;
            // The decode size is in whole 16-pixel macroblocks. For 1080p, width minus1 119 gives
            // 1920, and height minus1 67 with frame_mbs_only 1 gives 1088. frame_mbs_only 0
            // doubles the height for field pairs.
            LogUtil.Debug(string.Format("decW : {0} --- decH : {1}", decW, decH));

            //横幅
            W = (pic_width_in_mbs_minus1 + 1) * 16 - frame_crop_right_offset * 2 - frame_crop_left_offset * 2;

            //高さ
            H = (2 - frame_mbs_only_flag) * (pic_height_in_map_units_minus1 + 1) * 16 - (frame_crop_bottom_offset + frame_crop_top_offset) * 2 * (2 - frame_mbs_only_flag);

            // The view size subtracts the crop offsets in units of two pixels, doubled again
            // vertically for field coding. The 1088 example with a bottom offset of 4 gives 1088 -
            // 8 = 1080.
            LogUtil.Debug(string.Format("W : {0} --- H : {1}", W, H));

            return new SPSParam(decW, decH, W, H);
        }

        /// <summary>
        /// 圧縮バイナリからSPSを抜き出す
        /// </summary>
        /// <param name="data_"></param>
        /// <returns></returns>
        public static byte[] ReadSPS(byte[] data_)
        {
            // Finds each 00 00 00 01 followed by 0x67 (nal_ref_idc 3, type 7). It copies the bytes
            // after that header up to the next 4-byte start code or the end of data. Only 4-byte
            // start codes are recognised, every match appends to the same list, and an empty array
            // is returned when none is found.
            List<byte> spsDataAry = new List<byte>();

            for (int i = 0; i + 4 < data_.Length; ++i)
            {
                if(data_[i] == 0x00 &&
                    data_[i + 1] == 0x00 &&
                    data_[i + 2] == 0x00 &&
                    data_[i + 3] == 0x01 &&
                    data_[i + 4] == 0x67)
                {
                    // pos starts after the header byte, so the result begins at profile_idc, the
                    // first field ParseSPS reads.
                    int pos = i + 5;
                    while(true)
                    {
                        if(pos + 3 < data_.Length &&
                            data_[pos] == 0x00 &&
                            data_[pos + 1] == 0x00 &&
                            data_[pos + 2] == 0x00 &&
                            data_[pos + 3] == 0x01)
                        {
                            break;
                        }

                        if(data_.Length <= pos)
                        {
                            break;
                        }

                        spsDataAry.Add(data_[pos]);
                        pos++;
                    }
                }
            }

            return spsDataAry.ToArray();
        }

    }
}
