using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows;
using log4net;

namespace BRAVEBEX.Maps.Elevation.DataProviders.ALOS
{
	/// <summary>
	/// <para>Functions to parse the files of the ALOS DSM GeoTIFF tiles.</para>
	/// <para>No check for correct GeoTIFF specification is done. A ALOS DSM version 3.1 GeoTIFF file is assumed.</para>
	/// </summary>
    static class AlosTileParser
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(AlosTileParser));


		/// <summary>
		/// Reads the GeoTIFF file header.
		/// </summary>
		/// <param name="binaryReader">BinaryReader used to read the file.</param>
		static GeoTiffFileHeader? ReadGeoTiffHeader(BinaryReader binaryReader)
		{
			// Read the file header.
			byte[] bytes = binaryReader.ReadBytes(Marshal.SizeOf(typeof(GeoTiffFileHeader)));

			// Fix header.
			GCHandle gcHandle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			// PtrToStructure lays the raw bytes over the struct's fields, so the struct layout
			// must match the TIFF header byte for byte.
			GeoTiffFileHeader? geoTiffFileHeader = Marshal.PtrToStructure(
				   gcHandle.AddrOfPinnedObject(), typeof(GeoTiffFileHeader)) as GeoTiffFileHeader?;
			gcHandle.Free();

			return geoTiffFileHeader;
		}

		/// <summary>
		/// Parses the GeoTIFF file contents and creates a TileImage.
		/// </summary>
		/// <param name="tileId">Tile index of the tile to be parsed.</param>
		/// <param name="tileName">Name of the tile to be parsed. Used for logging errors.</param>
		/// <param name="fileStream">Stream connected to the GeoTIFF file of the tile.</param>
		/// <returns>If successful a TileImage is created, else null is returned.</returns>
		public static TileImage ParseTileFile(TileId tileId, string tileName, Stream fileStream)
		{
			TileImage tileImage = null;
			// parseOk gates every later step. After the first failed check nothing more is read,
			// and null is returned.
			var parseOk = true;

			var fileSize = fileStream.Length;

			// Using little-endian byte order.
			var binaryReader = new BinaryReader(fileStream);

			// Reads from the current stream position, so the stream must be positioned at its
			// start.
			GeoTiffFileHeader? geoTiffFileHeader = ReadGeoTiffHeader(binaryReader);

			if (geoTiffFileHeader != null)
			{
				GeoTiffFileHeader fileHeader = geoTiffFileHeader.Value;
				// Check header values.
				if (parseOk && fileHeader.endian != 0x4949)  // "II"
				{
					log.Error("Little endian expected." + "(" + tileName + ")");
					parseOk = false;
				}

				if (parseOk && fileHeader.file_identifier != 42)
				{
					log.Error("Not a TIFF file." + "(" + tileName + ")");
					parseOk = false;
				}

				// Check offset to image file directory.
				if (parseOk && fileSize < (fileHeader.offset_image_file_directory + 2))
				{
					// The 2 extra bytes hold the 16-bit entry count that starts the directory.
					log.Error("Invalid file size. Not big enough to contain image file directory header.");
					parseOk = false;

				}

				if (parseOk)
				{
					// Locate image file directory.
					binaryReader.BaseStream.Seek(fileHeader.offset_image_file_directory, SeekOrigin.Begin);

					// Read number of entries in image file directory.
					var numberImageFileItems = binaryReader.ReadUInt16();

					// The raw directory bytes are copied into this array, so each struct must
					// match one TIFF directory entry exactly.
					var imageFileDirectoryEntries = new ImageFileDirectoryEntry[numberImageFileItems];
					var memorySizeItem = Marshal.SizeOf(typeof(ImageFileDirectoryEntry));
					// With 12-byte entries, for example, 15 entries need 180 bytes after the
					// 2-byte count.
					var imageFileDirectorySize = memorySizeItem * numberImageFileItems;

					// Check size.
					if (fileSize < (fileHeader.offset_image_file_directory + 2 + imageFileDirectorySize))
					{
						log.Error("Invalid file size. Not big enough to contain image file directory entries. (" + tileName + ")");
						parseOk = false;
					}

					if (parseOk)
					{
						// Read directory entries.
						byte[] imageFileDirectoryEntriesBytes = binaryReader.ReadBytes(imageFileDirectorySize);

						if (imageFileDirectoryEntriesBytes != null)
						{
							// Fix header.
							GCHandle gcHandle2 = GCHandle.Alloc(imageFileDirectoryEntries, GCHandleType.Pinned);
							// The byte count equals the array's memory size because
							// imageFileDirectorySize is the entry count times the struct size.
							Marshal.Copy(imageFileDirectoryEntriesBytes, 0, gcHandle2.AddrOfPinnedObject(), imageFileDirectoryEntriesBytes.Length);
							gcHandle2.Free();


							// Zero means "tag not found" for the check after the loop, so a tag
							// whose value really is zero is treated as missing.
							uint stripOffsets = 0;
							uint width = 0;
							uint height = 0;

							// Loop over all image file directory entries.
							foreach (var imageFileDirectoryEntry in imageFileDirectoryEntries)
							{

								// Search for width.
								if (imageFileDirectoryEntry.identifier == 0x100)
								{
									// Only the inline value is used. If a tag occurs more than
									// once, the last one wins.
									width = imageFileDirectoryEntry.value_or_offset;
								}
								// Search for height.
								else if (imageFileDirectoryEntry.identifier == 0x101)
								{
									height = imageFileDirectoryEntry.value_or_offset;
								}
								// Search for strip offsets.
								else if (imageFileDirectoryEntry.identifier == 0x111)
								{
									// This value is treated as a file position that holds a 32-bit
									// offset to the pixel data, not as the pixel offset itself.
									stripOffsets = imageFileDirectoryEntry.value_or_offset;
								}
							}

							// Check that width, height and strip offsets were found.
							if ((width != 0) && (height != 0) && (stripOffsets != 0))
							{
								// Check that the strip offsets entry lies within the file.
								if (fileSize < (stripOffsets + 4L))
								{
									// Four bytes are needed to read the 32-bit data offset.
									log.Error("Invalid file size. Not big enough to contain image data strip offsets. (" + tileName + ")");
									parseOk = false;
								}
								else
								{
									// Locate image data strip offsets.
									binaryReader.BaseStream.Seek(stripOffsets, SeekOrigin.Begin);

									// Read position in file for image data.
									var imageDataOffset = binaryReader.ReadUInt32();

									// Read "height" number of 16-bit height values.
									var size = (long)width * height;
									// Example: a 3600 x 3600 tile has 12,960,000 samples and needs
									// 25,920,000 bytes.
									var imageDataSize = size * 2L; // elementSize (2 bytes) per pixel

									// Check that the image data lies within the file.
									if (imageDataSize > int.MaxValue || fileSize < (imageDataOffset + imageDataSize))
									{
										// The int.MaxValue limit is needed because ReadBytes and
										// the array sizes take an int. Widening to long keeps
										// width * height from overflowing uint.
										log.Error("Invalid file size. Not big enough to contain image data. (" + tileName + ")");
										parseOk = false;
									}
									else
									{
										// Locate image data.
										binaryReader.BaseStream.Seek(imageDataOffset, SeekOrigin.Begin);

										// All samples are read from one offset, so the pixel data
										// must form a single contiguous block.
										byte[] imageDataBytes = binaryReader.ReadBytes((int)imageDataSize);
										// Create Int16 array.
										var imageData = new Int16[(int)size];
										// BlockCopy reinterprets byte pairs in the host's byte
										// order, which matches the little-endian order checked
										// above only on little-endian hosts.
										Buffer.BlockCopy(imageDataBytes, 0, imageData, 0, imageDataBytes.Length);
										// Rows are kept in file order; AlosTileReader flips the
										// row index when it reads them.
										tileImage = new TileImage { TileId = tileId, Width = (int)width, Height = (int)height, Data = imageData };
									}
								}


							}
							else
							{
								log.Error("image with, height or strip offsets not found (" + tileName + ")");
								parseOk = false;
							}
						}
						else
						{
							parseOk = false;
						}
					}
				}
			}
			else
			{
				parseOk = false;
			}

			// Null signals any failure. Most causes are logged together with the tile name.
			return tileImage;
		}

	}




}
