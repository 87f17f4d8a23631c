/*
 * Declares the numeric codes for the LANNONIX GEM layer: communication and control states, result
 * codes for event reports and message handling, process-program message kinds, and status-variable
 * data types. A nested static class holds the acknowledge, error and status code sets. Three
 * delegates give the signatures for message, process-program and terminal-text callbacks. Many
 * members set explicit, non-contiguous values, and each member without one takes the previous
 * value plus one. Inserting, removing or reordering a member therefore shifts the integers that
 * other code stores or compares.
 */
namespace LANNONIX
{
	/// <summary>
	/// The three values are spaced apart rather than 1, 2, 3. Casting any other integer to this
	/// type still succeeds, but it matches no named member.
	/// </summary>
	public enum COMM_STATE
	{
		DISABLE = 1,
		NOT_COMMUNICATING = 3,
		COMMUNICATING = 7
	}

	/// <summary>
	/// Numbering starts at 1 and runs through ONLINE_REMOTE = 5. These are the same numbers, in the
	/// same order, as SecsGem_State.iGemControlState, so a cast between the two maps each state to
	/// its counterpart.
	/// </summary>
	public enum CONTROL_STATE
	{
		OFFLINE_EQP_OFFLINE = 1,
		OFFLINE_ATTEMPT_ONLINE,
		OFFLINE_HOSE_OFFLINE,
		ONLINE_LOCAL,
		ONLINE_REMOTE
	}

	/// <summary>
	/// SUCCESS is 0 and EVENT_ID_NOT_FOUND is 1. The list then jumps to 3, 4, 5, then to 9, 10, and
	/// finally 99, so there is no member for 2, 6, 7 or 8.
	/// </summary>
	public enum EVENT_REPORTSEND_RESULT
	{
		SUCCESS,
		EVENT_ID_NOT_FOUND,
		OFF_LINE_STATE = 3,
		NOT_COMMUNICATING,
		NOT_AT_SPOOL_ENABLE_LIST,
		EVENTID_DISABLED = 9,
		MSG_TOO_LARGE,
		UNKOWN_FAIL = 99
	}

	public enum PP_TYPE
	{
		PP_DELETE = 1,
		PP_UPLOAD,
		PP_DOWNLOAD,
		PP_LOAD_INQUIRE,
		PP_INQUIRE_GRANT,
		PP_SEND_ACK,
		PP_REQUEST_RESULT,
		RECEIVE_NEW_EC,
		/// <summary>
		/// Numbering restarts at 11 here, so the command kinds run 11 to 15 and sit apart from the
		/// 1 to 8 notification kinds above. CMD_ALARM_SET jumps again to 21.
		/// </summary>
		CMD_PP_LOAD_INQUIRE = 11,
		CMD_UNFORMATTED_PP_SEND,
		CMD_UNFORMATTED_PP_REQUEST,
		CMD_FORMATTED_PP_SEND,
		CMD_FORMATTED_PP_REQUEST,
		CMD_ALARM_SET = 21
	}

	/// <summary>
	/// PROCESS_OK is 0. The values are 0, 1, 3, 4, 5, 7, 9 and 10. EVENTID_DISABLED is 9 here, the
	/// same as in EVENT_REPORTSEND_RESULT.
	/// </summary>
	public enum PROCESS_MSG_RESULT
	{
		PROCESS_OK,
		CAN_NOT_REPLY_MESSAGE,
		UNKNOWN_STREAM = 3,
		NOT_COMMUNICATING,
		UNKNOWN_FUNCTION,
		ILLEGAL_DATA = 7,
		EVENTID_DISABLED = 9,
		GEM_NOT_READY
	}

	/// <summary>
	/// Every member carries an explicit code, and there is no member for 0. These numbers must stay
	/// exactly as written wherever they are matched against data types.
	/// </summary>
	public enum SV_DATA_TYPE
	{
		SV_LIST_TYPE = 1,
		SV_BINARY_TYPE = 33,
		SV_BOOLEAN_TYPE = 37,
		SV_ASCII_TYPE = 65,
		SV_INT_1_TYPE = 101,
		SV_INT_2_TYPE = 105,
		SV_INT_4_TYPE = 113,
		SV_FT_8_TYPE = 129,
		SV_FT_4_TYPE = 145,
		SV_UINT_1_TYPE = 165,
		SV_UINT_2_TYPE = 169,
		SV_UINT_4_TYPE = 177
	}

	/// <summary>
	/// Groups the code sets used inside this assembly. Because the class is internal, these enums
	/// are not visible to callers outside it.
	/// </summary>
	internal static class SecsGem_State
	{
		public enum ACKC10
		{
			Accepted,
			Message_will_not_be_displayed,
			Terminal_not_available
		}

		public enum ACKC7
		{
			Accepted,
			Permission_not_granted,
			length_error,
			matrix_overflow,
			PPID_not_found,
			unsupported_mode,
			other_error
		}

		public enum ALCD
		{
			Personal_Safety = 1,
			Equipment_Safety,
			Parameter_control_warning,
			Parameter_control_error,
			Irrecoverable_error,
			Equipment_status_warning,
			Attention_flags,
			Data_integrity
		}

		/// <summary>
		/// Enable is 128 and Disable is 0, so the two members are not 0 and 1.
		/// </summary>
		public enum ALED
		{
			Enable = 128,
			Disable = 0
		}

		public enum CAACK
		{
			ok,
			invalid_command,
			cannot_perform_now,
			invalid_data_or_argument,
			initiated_for_asynchronous_completion,
			rejected_invalid_state,
			command_performed_with_errors
		}

		public enum CARRIERACTION
		{
			Proceed_With_Carrier_1st,
			Cancel_Carrier_At_Port,
			Cancel_Carrier,
			Carrier_Release
		}

		public enum CIMConnect
		{
			Connected,
			Disconnected
		}

		public enum CJState
		{
			QUEUED,
			WAITINGFORSTART,
			EXECUTING,
			PAUSED,
			COMPLETED
		}

		public enum CommandAvailability
		{
			Executing_Cmd,
			Cmd_undefined,
			Execution_disabled_currently,
			Execution_disabled
		}

		/// <summary>
		/// Starts at 1, so CPACK has no member for 0.
		/// </summary>
		public enum CPACK
		{
			unknown_CPNAME = 1,
			illegal_value_CPVAL,
			illegal_format_CPVAL
		}

		/// <summary>
		/// Counts up by one from 90000, so the final member, Equipment_status_is_DOWN, is 90031.
		/// Adding a member in the middle renumbers every member after it.
		/// </summary>
		public enum CarrierActionErr
		{
			No_Carrier_for_Action = 90000,
			Jobs_are_still_in_processing,
			Carrier_ID_not_match,
			Load_Port_Not_Available,
			Unknown_Carrier_Action,
			Slot_Map_not_match,
			Slot_Map_data_not_found,
			Content_Map_data_not_found,
			Object_Type_not_supported,
			Attribute_does_not_exist,
			Unknown_Control_Job_Command,
			Unknown_Process_Job_Command,
			CJID_does_not_exist,
			PJID_does_not_exist,
			PPID_does_not_exist,
			PPID_execution_disabled,
			Slot_is_empty_or_abnormal,
			Slot_is_already_assigned_by_anothe_PRJob,
			Process_Job_is_still_running,
			Some_wafer_in_the_PJ_are_not_in_carrier,
			PJ_already_existed,
			Carrier_ID_does_not_exist,
			SlotID_out_of_range,
			PJID_is_still_active,
			CJID_already_existed,
			No_valid_PJID_found,
			PJID_is_not_in_the_same_carrier,
			Specified_CJID_is_empty,
			CJID_is_still_active,
			PJID_does_not_assign_any_wafer,
			Command_not_accept_for_now,
			Equipment_status_is_DOWN
		}

		/// <summary>
		/// Starts at 0 with three states. Its numbering does not match CONTROL_STATE or
		/// iGemControlState, so a direct cast between them changes the meaning.
		/// </summary>
		public enum ControlStatus
		{
			Offline,
			Online_Local,
			Online_Remote
		}

		public enum DRACK
		{
			ok,
			out_of_space,
			invalid_format,
			RPTID_already_defined,
			invalid_VID
		}

		public enum EquipmentConstantAck
		{
			ok,
			constant_not_exist,
			busy,
			value_out_of_range
		}

		public enum ERACK
		{
			ok,
			denied
		}

		public enum ERRORCODE
		{
			ok,
			unknown_object,
			unknown_class,
			unknown_object_instance,
			unknown_attribute_type,
			read_only_attribute,
			invalid_attribute_value,
			syntax_error,
			verification_error,
			validation_error,
			object_ID_in_use,
			improper_parameters,
			missing_parameters,
			unsupported_option_requested,
			busy,
			unavailable,
			command_not_valid_in_current_state,
			no_material_altered,
			partially_processed,
			all_material_processed,
			recipe_specification_error,
			failure_when_processing,
			failure_when_not_processing,
			lack_of_material,
			job_aborted,
			job_stopped,
			job_cancelled,
			cannot_change_selected_recipe,
			unknown_event,
			duplicate_report_ID,
			unknown_data_report,
			data_report_not_linked,
			unknown_trace_report,
			duplicate_trace_ID,
			too_many_reports,
			invalid_sample_period,
			group_size_too_large,
			recovery_action_invalid,
			busy_with_previous_recovery,
			no_active_recovery,
			recovery_failed,
			recovery_aborted,
			invalid_table_element,
			unknown_table_element,
			cannot_delete_predefined,
			invalid_token,
			invalid_parameter,
			carrier_id_not_matched
		}

		public enum EquipmentStatus
		{
			IDLE,
			RUN,
			DOWN
		}

		public enum HCACK
		{
			ok,
			invalid_cmd,
			connot_do_now,
			parameter_error,
			initiated_for_synchronous_completion,
			regected_already_in_desired_condition,
			invalid_object
		}

		public enum LPClampMode
		{
			Clamp,
			UnClamp,
			Docked,
			UnDocked
		}

		public enum LPIDStatus
		{
			ID_NOT_READ,
			ID_READ_FAIL,
			ID_Verification_OK,
			ID_Verifcation_Fail,
			/// <summary>
			/// Jumps from 3 to 10, so the values 4 through 9 are unnamed.
			/// </summary>
			ID_WAITING_FOR_HOST = 10
		}

		public enum LPMAPStatus
		{
			Slot_Map_Not_Read,
			Slot_Map_Read,
			Slot_Map_Verification_OK,
			Slot_Map_Verification_Fail
		}

		public enum LPStatus
		{
			Ready_To_Load,
			Transfer_Block,
			Load_Complete,
			Ready_To_Unload,
			Unload_Transfer_Complete
		}

		public enum LRACK
		{
			ok,
			out_of_space,
			invalid_format,
			CEID_links_already_defined,
			CEID_invalid,
			RPTID_invalid
		}

		/// <summary>
		/// Starts at 1, so UnknownStatus is 7 and a default-initialised value of 0 names no member.
		/// </summary>
		public enum ModuleStatus
		{
			Initializing = 1,
			Online_Ready,
			Maintenance,
			Processing,
			Paused,
			BreakLine,
			UnknownStatus
		}

		public enum ONLACK
		{
			ok,
			refused,
			already_online
		}

		public enum OvenProcess
		{
			Stop,
			Start
		}

		public enum ProcessProgramGrant
		{
			ok,
			already_have,
			no_space,
			invalid_PPID,
			busy,
			will_not_accept,
			other_error
		}

		public enum PPUpdated
		{
			Created,
			Edited,
			Deleted
		}

		public enum PRSTATE
		{
			JOBQUEUED,
			JOBACTIVE,
			PROCESSING,
			JOBCOMPLETE,
			ABORTED,
			PAUSED
		}

		public enum PortAccessMode
		{
			PGV,
			OHT
		}

		public enum RCMD
		{
			/// <summary>
			/// Counts up from 50000, so SELECT_PP is 50007.
			/// </summary>
			OFFLINE = 50000,
			ONLINE,
			REMOTE,
			PAUSE,
			RESUME,
			STOP,
			ABORT,
			SELECT_PP
		}

		public enum RSDA
		{
			ok,
			retryable_busy,
			no_spool_data
		}

		public enum RSPACK
		{
			ok,
			rejected
		}

		public enum SLOTSTATUS
		{
			Undefined,
			Empty,
			Not_Empty,
			Not_Normal,
			Normal,
			Double_Slotted,
			Cross_Slotted
		}

		public enum SpoolOut
		{
			Transmit,
			Purge
		}

		public enum SubstrateStatus
		{
			UNOCCUPIED,
			OCCUPIED,
			UNKNOWN
		}

		public enum TIAACK
		{
			ok,
			too_many_SVIDs,
			no_more_traces_allowed,
			invalid_period,
			unknown_SVID,
			bad_REPGSZ
		}

		public enum TIACK
		{
			ok,
			not_done
		}

		public enum TerminalId
		{
			Broad_cast,
			Warning
		}

		public enum UNITNO
		{
			Robot = 1,
			Oven,
			Foup_Opener,
			PLC,
			/// <summary>
			/// Jumps from PLC = 4 to 99.
			/// </summary>
			Entire_Device = 99
		}

		public enum iGemControlState
		{
			Offline_EQP = 1,
			Offline_AttempOnLine,
			Offline_Host,
			OnLine_Local,
			OnLine_Remote
		}
	}

	/// <summary>
	/// Handler signature for a received message: seven integer-and-object values, with the payload
	/// passed as an untyped object plus its length.
	/// </summary>
	public delegate void _ICGWrapperEvents_CGEventEventHandler(int lID, int S, int F, int W_Bit, int SystemBytes, object RawData, int Length);

	/// <summary>
	/// Handler signature that reports a process-program message kind together with its identifier
	/// string.
	/// </summary>
	public delegate void _ICGWrapperEvents_PPEventEventHandler(PP_TYPE MsgID, string PPID);

	public delegate void _ICGWrapperEvents_TerminalMsgReceiveEventHandler(string Message);
}
