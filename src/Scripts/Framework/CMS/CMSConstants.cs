/// <summary>
/// Groups three enums in a static class, so they are named as CMSConstants.Language,
/// CMSConstants.Worksheet and CMSConstants.ContentKey. Each enum numbers its members from 0 in
/// declaration order, so none is ContentKey's default value. Inserting or reordering members
/// changes the numbers of the ones after them.
/// </summary>
public static class CMSConstants
{
	public enum Language
	{
		en_GB,
	}

    public enum Worksheet
    {
        Main,
        Attractor,
    }

	public enum ContentKey
	{
		none,
		attractor_warning_screen_title,
		attractor_warning_screen_body,
		attractor_tip_1,
		attractor_tip_2,
		attractor_tip_3,
		button_connecting_instruction_back,
		button_connecting_screen_back,
		button_cooldown_rover_alive,
		button_cooldown_rover_died,
		confirm_queue_number,
		connection_error,
		connection_instruction_body,
		connection_network_error,
		connection_network_error_title,
		connection_screen_instruction_title,
		connection_screen_title,
		connection_status,
		error_powerup_text,
		launching_message,
		launching_message_projector,
		main_menu_aim,
		position_in_queue,
		tooltip_clear_prompt,
		tooltip_drawing_prompt,
		tooltip_engine_prompt,
		tooltip_error_prompt,
		tooltip_send_prompt,
		tooltip_wheel_delete_prompt,
		tooltip_wheel_prompt,
		tooltip_wheel_scale_desktop_prompt,
		tooltip_wheel_scale_prompt,
	}
}
