/*
 * One error entry: code, field name and message text.
 */
namespace TelreVo.Game.ServiceModel.Dtos
{
	public class ResponseError
    {
		public string ErrorCode { get; set; }

		public string FieldName { get; set; }

		public string Message { get; set; }
    }
}
