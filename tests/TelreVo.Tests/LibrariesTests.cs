using System;
using System.Collections.Generic;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using Xunit;

namespace TelreVo.Tests
{
    public class LibrariesTests
    {
        [Fact]
        public void JsonWrapperWritesEnumsByNameAndReadsThemBack()
        {
            var item = new LunchBoxItemDto {
                ElementType = eElementTypeId.ETY_FIRE,
                MainCharacter = eCharacterId.CBS_CHAR_FOOD_HERO_010,
                SubCharacter = eCharacterId.NULL,
            };
            string json = JSONWrapper.Serialize(item);
            Assert.Contains("\"ElementType\":\"ETY_FIRE\"", json);

            var back = JSONWrapper.Deserialize<LunchBoxItemDto>(json);
            Assert.Equal(eCharacterId.CBS_CHAR_FOOD_HERO_010, back.MainCharacter);
            Assert.Equal(eElementTypeId.ETY_FIRE, back.ElementType);
        }

        [Fact]
        public void ServiceResponseReadsEnumsAsNumbersOrNamesAndSkipsUnknownMembers()
        {
            var byNumber = (StageInfoResponseDto)JSONWrapper.Deserialize(
                "{\"Status\":" + (int)OperationStatus.Success + ",\"Unknown\":[1,2]}", typeof(StageInfoResponseDto));
            var byName = (StageInfoResponseDto)JSONWrapper.Deserialize(
                "{\"Status\":\"Success\",\"Friends\":null}", typeof(StageInfoResponseDto));
            Assert.Equal(OperationStatus.Success, byNumber.Status);
            Assert.Equal(OperationStatus.Success, byName.Status);
        }

        [Fact]
        public void UntypedJsonValuesComeBackAsPlainDictionariesAndBoxedInts()
        {
            // The campaign readers unbox CampaignParam values straight to int and parse the rest as text.
            var param = JSONWrapper.Deserialize<Dictionary<string, object>>(
                "{\"EliteElixirFree\":3,\"Rate\":1.5,\"Start\":\"2014-01-02T03:04:05Z\",\"Big\":3000000000,\"Nested\":{\"a\":1}}");
            Assert.Equal(3, (int)param["EliteElixirFree"]);
            Assert.Equal(1.5, (double)param["Rate"]);
            Assert.Equal("2014-01-02T03:04:05Z", (string)param["Start"]);
            Assert.Equal(3000000000L, (long)param["Big"]);
            Assert.Equal(1, (int)((Dictionary<string, object>)param["Nested"])["a"]);
        }

        [Fact]
        public void CsvReadsQuotedFieldsByHeaderAndCountsDataRows()
        {
            string content = "Id,Name,Count\r\n1,\"Fire, Red\",\"\"\r\n\r\n2,\"Say \"\"hi\"\"\nagain\", 7 \n";
            Assert.Equal(2, TelreVo.Csv.GetRowCount(content));

            var csv = new TelreVo.Csv(content);
            Assert.True(csv.reader.ReadNextRecord());
            Assert.Equal("Fire, Red", csv.Get("Name"));
            Assert.Equal(0, csv.GetInt("Count"));
            Assert.True(csv.reader.ReadNextRecord());
            Assert.Equal("Say \"hi\"\nagain", csv.Get("Name"));
            Assert.Equal(7, csv.GetInt("Count"));
            Assert.Throws<ArgumentException>(() => csv.Get("Missing"));
            Assert.False(csv.reader.ReadNextRecord());
        }

        [Fact]
        public void ReplayStreamWritesLittleEndianAndReadsItBack()
        {
            var record = new ReplayStream(16);
            record.WriteUInt(0x01020304u);
            record.WriteInt16(-2);
            record.WriteInt32(-100000);
            record.WriteFloat(1.5f);
            record.WriteByte(7);
            byte[] bytes = record.ToArray();
            Assert.Equal(15, bytes.Length);
            Assert.Equal(new byte[] { 4, 3, 2, 1, 0xFE, 0xFF }, bytes[0..6]);

            var play = new ReplayStream(bytes, true);
            Assert.Equal(0x01020304u, play.PeekUint());
            Assert.Equal(0x01020304u, play.ReadUInt());
            Assert.Equal((short)-2, play.ReadInt16());
            Assert.Equal(-100000, play.ReadInt32());
            Assert.Equal(1.5f, play.ReadFloat());
            Assert.Equal((byte)7, play.ReadByte());
            Assert.Equal(0, play.ReadBytesAvailable);
        }

        [Fact]
        public void ReplayStreamRefusesWritesPastItsCapacity()
        {
            var full = new ReplayStream(4);
            full.WriteUInt(1u);
            Assert.Throws<ArgumentOutOfRangeException>(() => full.WriteByte(1));

            // Only the first byte is checked, so a four-byte write two bytes from the end fails in the converter.
            var nearEnd = new ReplayStream(6);
            nearEnd.WriteUInt(1u);
            Assert.ThrowsAny<ArgumentException>(() => nearEnd.WriteInt32(2));
        }
    }
}
