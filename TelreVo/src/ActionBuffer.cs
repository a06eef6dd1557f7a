/// <summary>
/// 描画フレーム記録と処理行動バッファ機能を合わせ持つクラス
/// </summary>
public class ActionBuffer
{
    /// <summary>
    /// One stream serves both modes: recording appends through the write offset, playback consumes
    /// through the read offset.
    /// </summary>
    public ReplayStream Stream { get; set; }
    private ActionType  ActiveAction { get; set; }
    /// <summary>
    /// Frame stamp of the next record, read ahead from the stream; -1 until a stamp has been read,
    /// so it matches no non-negative frame.
    /// </summary>
    private int         NextActionFrame { get; set; }

    //=========================================================================
    public ActionBuffer(byte[] actionBuffer)
    {
        ActiveAction    = ActionType.None;
        NextActionFrame = -1;

        // A null buffer means recording into a fresh 1024 * 256 = 262144 byte array; any array
        // means playback of its whole content.
        if (actionBuffer == null)
        {
            // リプレイデータがなければ記録モード
            Stream = new ReplayStream(1024 * 256);
        }
        else
        {
            // リプレイデータがあれば再生モード
            Stream = new ReplayStream(actionBuffer, setWriteToEnd: true);
		    // Primes NextActionFrame with the first record's frame stamp so the first
		    // GetNextAction call has something to compare against.
		    EndRead();
        }

    }

	//=========================================================================
    /// <summary> 
    /// バイトバッファのリセット
    /// </summary>
	public void ResetStream()
    {
        // After the reset the read position is back at zero, so the first frame stamp has to be
        // read again before playback can resume.
        Stream.Reset();
        EndRead();
    }

	//=========================================================================
    /// <summary> 
    /// バイトバッファの圧縮/格納(シリアライズ)
    /// </summary>
	public byte[] GetBuffer()
    {
        return Stream.ToArray();
    }
    
	//=========================================================================
    /// <summary> 
    /// フレーム単位で行動の種類(ActionType)を記録から取り出す
    /// </summary>
	public ActionType GetNextAction(int frameCounter)
    {
        // Returns None on every frame except the one whose number equals the stored stamp.
        if (!IsNextFrame(frameCounter)) return ActionType.None;

        ActionType action = ActionType.None;
        if (Stream.ReadBytesAvailable > 0)
        {
            // A marker is only present where the recorded action type changed; otherwise the
            // record reuses the type still held in ActiveAction.
            if (CheckNewMarker())
            {
                ActiveAction = (ActionType)Stream.ReadByte();
            }
            action = ActiveAction;
        }
        return action;
    }
    
	//=========================================================================
    /// <summary> 
    /// タッチON/OFFを記録
    /// </summary>
	public void WriteTouchInput( TelreVo.DrTouch touch , int frameCounter)
    {
        // Each record is an int32 frame stamp, then an optional marker and type byte, then 16
        // payload bytes: 2 single bytes, 5 Int16 values and 1 float.
        SetActionType(ActionType.TouchInput, frameCounter);
        Stream.WriteByte((byte)touch.fingerId);
        Stream.WriteByte((byte)touch.phase);
        // The short casts drop fractions, and values outside -32768..32767 wrap.
        Stream.WriteInt16((short)touch.position.x);
        Stream.WriteInt16((short)touch.position.y);
        Stream.WriteInt16((short)touch.worldPosition.x );	//< int16だと30000x17(ドット)まで対応可能
        Stream.WriteInt16((short)touch.worldPosition.y );
        Stream.WriteInt16((short)touch.worldPosition.z );
        Stream.WriteFloat(touch.beganTime);
    }

	//=========================================================================
    /// <summary> 
    /// タッチON/OFFを記録から取り出し
    /// </summary>
	public void ReadTouchInput(ref TelreVo.DrTouch touch)
    {
        // Fields must be read in exactly the order WriteTouchInput writes them; this is called
        // after GetNextAction has consumed the stamp and any marker.
        touch.fingerId = Stream.ReadByte();
        touch.phase    = (UnityEngine.TouchPhase)Stream.ReadByte();
        touch.position.x = Stream.ReadInt16();
        touch.position.y = Stream.ReadInt16();
        touch.worldPosition.x = Stream.ReadInt16();
        touch.worldPosition.y = Stream.ReadInt16();
        touch.worldPosition.z = Stream.ReadInt16();
        touch.beganTime = Stream.ReadFloat();

        // Reads the following record's stamp; if it is the same frame, calling GetNextAction again
        // in that frame returns the next record too.
        EndRead();
    }

	//=========================================================================
    /// <summary> 
    /// 行動の種類(ActionType)を記録
    /// </summary>
    private void SetActionType(ActionType type , int frameCounter)
    {
        // A stamp is written for every record, even when the action type repeats.
        Stream.WriteInt32(frameCounter);

        // Repeated types skip the marker, so the first record costs 4 + 4 + 1 = 9 header bytes and
        // later ones of the same type only 4.
        if (ActiveAction == type) return;
        ActiveAction = type;

        Stream.WriteUInt(251707119);		//< マジックナンバー
        Stream.WriteByte((byte)(uint)ActiveAction);
    }
    
	//=========================================================================
    /// <summary> 
    /// いずれかの行動の種類(ActionType)を記録から取り出すのに有効な行動かどうか
    /// </summary>
	private bool CheckNewMarker()
    {
        // Fewer than 4 unread bytes cannot hold a marker, and PeekUint does no bounds check of its
        // own.
        if (Stream.ReadBytesAvailable < sizeof(uint)) return false;
        bool exists = Stream.PeekUint() == 251707119;		//< マジックナンバー
        // The marker is consumed only on a match; otherwise the next bytes are the payload and
        // must stay unread.
        if (exists) Stream.ReadUInt();
        return exists;
    }

	//=========================================================================
    /// <summary> 
    /// いずれかの行動の種類(ActionType)を記録から取り出そうとするフレームが適切かどうか
    /// </summary>
	private bool IsNextFrame(int currentFrame)
    {
        // 現在フレームのNextFrameにあたりであれば次の行動はいつになるかを読み出しておく
        if (currentFrame > NextActionFrame && Stream.ReadBytesAvailable >= sizeof(int))
        {
            // A new stamp is read only once the current frame has passed the stored one: with
            // stamp 10, frames up to 10 read nothing and frame 11 reads the next stamp.
            NextActionFrame = Stream.ReadInt32();
        }
        return currentFrame == NextActionFrame;
    }
    
	//=========================================================================
    /// <summary> 
    /// 行動の種類(ActionType)を記録から最初に取り出す
    /// </summary>
	private void EndRead()
    {
        if (Stream.ReadBytesAvailable >= sizeof(int))
        {
            NextActionFrame = Stream.ReadInt32();
        }
    }
}
