using System;
using TelreVo.Game.ServiceModel.Dtos;
using TelreVo.Game.Shared;
using Xunit;

namespace TelreVo.Tests
{
    public class LibrariesTests
    {
        [Fact]
        public void JsonWrapperWritesEnumsByNameAndReadsThemByNameOrNumber()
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

            var byNumber = (StageInfoResponseDto)JSONWrapper.Deserialize(
                "{\"Status\":" + (int)OperationStatus.Success + ",\"Unknown\":[1,2]}", typeof(StageInfoResponseDto));
            Assert.Equal(OperationStatus.Success, byNumber.Status);
        }

        [Fact]
        public void CampaignParamsFromTheServiceSetTheInviteRewardsAndMissingOnesKeepTheDefault()
        {
            var campaigns = JSONWrapper.Deserialize<GetCampaignResponseDto>(
                "{\"Campaigns\":[{\"CampaignId\":\"INVITE_COIN\",\"CampaignParam\":{\"CoinAmount\":30}}]}").Campaigns;
            Assert.Equal(30, SocialHelper.GetCoinRewardAmount(campaigns));
            Assert.Equal((int)GameDefinitions.DEF_PER_FRIEND_INVITE_ELIXIR_REWARD_AMT, SocialHelper.GetElixirRewardAmount(campaigns));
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
        }
    }
}
