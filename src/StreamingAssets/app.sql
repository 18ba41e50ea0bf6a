-- The game's catalogue (app.db): the shop's products and items, characters, furniture, boutiques,
-- levels, VIP levels, quests, contests and deals. The host turns it into app.db in the app's
-- streaming assets. Tables and columns follow the models' [Table]/[Column] mapping.

CREATE TABLE "item" (
	"item_id" integer primary key,
	"item_name" varchar,
	"brand_id" integer,
	"category_id" integer,
	"meta_category_id" integer,
	"asset_type" varchar,
	"json_type" varchar,
	"efa_file_name" varchar,
	"template_package_file_name" varchar,
	"material_color_hd_pvretc1_package_file_name" varchar,
	"thumbnail" varchar,
	"deal_id" integer,
	"is_award_item" integer,
	"color_tag_id_1" integer,
	"color_tag_id_2" integer,
	"color_tag_id_3" integer,
	"feature_tag_id_1" integer,
	"feature_tag_id_2" integer,
	"feature_tag_id_3" integer,
	"feature_tag_id_4" integer,
	"feature_tag_id_5" integer,
	"feature_tag_id_6" integer
);
CREATE TABLE "you_customization" (
	"you_customization_id" integer primary key,
	"item_id" integer,
	"name" varchar,
	"unlock_level" integer,
	"min_vip_level" integer,
	"coin_cost" integer,
	"gem_cost" integer,
	"is_hidden" integer,
	"unlock_quest_id" integer,
	"quest_event_id" integer,
	"deal_id" integer,
	"daily_limited_date" varchar
);
CREATE TABLE "character" (
	"character_id" integer primary key,
	"name" varchar,
	"display_name" varchar,
	"character_type" varchar,
	"character_thumbnail" varchar,
	"spawn_level" integer,
	"unlock_level" integer,
	"boutique_id" integer,
	"start_deactivated" integer
);
CREATE TABLE "character_item" (
	"character_item_id" integer primary key,
	"character_id" integer,
	"item_id" integer
);
CREATE TABLE "category" (
	"category_id" integer primary key,
	"parent_category_id" integer,
	"display_name" varchar,
	"order" integer,
	"unlock_level" integer,
	"dressup_unlock_level" integer,
	"can_dressup" integer,
	"only_for_you" integer,
	"ui_tab_group" integer
);
CREATE TABLE "meta_category" (
	"meta_category_id" integer primary key,
	"display_name" varchar
);
CREATE TABLE "brand" (
	"brand_id" integer primary key,
	"display_name" varchar,
	"order" integer
);
CREATE TABLE "manufacturer" (
	"manufacturer_id" integer primary key,
	"display_name" varchar
);
CREATE TABLE "props" (
	"props_id" integer primary key,
	"thumbnail" varchar,
	"props_bundle_name_1" varchar,
	"props_bundle_name_2" varchar,
	"props_bundle_name_3" varchar,
	"props_bundle_name_4" varchar,
	"deal_id" integer,
	"color_tag_id_1" integer,
	"color_tag_id_2" integer,
	"color_tag_id_3" integer,
	"feature_tag_id_1" integer,
	"feature_tag_id_2" integer,
	"feature_tag_id_3" integer,
	"feature_tag_id_4" integer,
	"feature_tag_id_5" integer,
	"feature_tag_id_6" integer
);
CREATE TABLE "product_behaviour" (
	"product_behaviour_id" integer primary key,
	"try_furniture_type_id" integer
);
CREATE TABLE "style_tag" (
	"style_tag_id" integer primary key,
	"object_type" varchar,
	"object_id" integer,
	"display_name" varchar
);
CREATE TABLE "color_tag" (
	"color_tag_id" integer primary key,
	"display_name" varchar
);
CREATE TABLE "general_config" (
	"key" varchar primary key,
	"value" varchar
);
CREATE TABLE "furniture" (
	"furniture_id" integer primary key,
	"furniture_name" varchar,
	"display_name" varchar,
	"furniture_type_id" integer,
	"manufacturer_id" integer,
	"thumbnail" varchar,
	"streaming_bundle_ggl" varchar,
	"streaming_bundle_path" varchar,
	"coin_cost" integer,
	"gem_cost" integer,
	"xp_gain" integer,
	"unlock_level" integer,
	"unlock_quest_id" integer,
	"max_qty" integer,
	"max_qty_gem_unlock_cost" integer,
	"price_escalate_factor" float,
	"is_hidden" integer,
	"deal_id" integer
);
CREATE TABLE "furniture_color" (
	"furniture_color_id" integer primary key,
	"furniture_id" integer,
	"display_name" varchar
);
CREATE TABLE "furniture_type" (
	"furniture_type_id" integer primary key,
	"display_name" varchar,
	"min_unlock_level" integer
);
CREATE TABLE "furniture_level_limit" (
	"furniture_level_limit_id" integer primary key,
	"furniture_id" integer,
	"user_level" integer,
	"max_qty" integer
);
CREATE TABLE "mannequin_setting" (
	"mannequin_setting_id" integer primary key,
	"furniture_id" integer,
	"list_type" varchar,
	"definition_type" varchar,
	"definition_id" integer
);
CREATE TABLE "boutique_default_furniture" (
	"boutique_default_furniture_id" integer primary key,
	"boutique_id" integer,
	"furniture_id" integer,
	"furniture_color_id" integer,
	"position_x" float,
	"position_z" float,
	"rotation_y" float
);
CREATE TABLE "wallpaper" (
	"wallpaper_id" integer primary key,
	"boutique_id" integer,
	"display_name" varchar,
	"thumbnail" varchar,
	"streaming_bundle_ggl" varchar,
	"streaming_bundle_path" varchar,
	"coin_cost" integer,
	"gem_cost" integer,
	"unlock_level" integer,
	"unlock_quest_id" integer,
	"is_hidden" integer,
	"deal_id" integer,
	"color_tag_id_1" integer,
	"color_tag_id_2" integer,
	"color_tag_id_3" integer,
	"feature_tag_id_1" integer,
	"feature_tag_id_2" integer,
	"feature_tag_id_3" integer,
	"feature_tag_id_4" integer,
	"feature_tag_id_5" integer,
	"feature_tag_id_6" integer
);
CREATE TABLE "floor_tile" (
	"floor_tile_id" integer primary key,
	"boutique_id" integer,
	"display_name" varchar,
	"thumbnail" varchar,
	"tile_order" integer,
	"coin_cost" integer,
	"gem_cost" integer,
	"unlock_level" integer,
	"unlock_quest_id" integer,
	"is_hidden" integer,
	"deal_id" integer,
	"color_tag_id_1" integer,
	"color_tag_id_2" integer,
	"color_tag_id_3" integer,
	"feature_tag_id_1" integer,
	"feature_tag_id_2" integer,
	"feature_tag_id_3" integer,
	"feature_tag_id_4" integer,
	"feature_tag_id_5" integer,
	"feature_tag_id_6" integer
);
CREATE TABLE "boutique" (
	"boutique_id" integer primary key,
	"display_name" varchar,
	"boutique_name_short" varchar,
	"dressup_screen" varchar,
	"unlock_level" integer,
	"default_floor_tile_id_grid" varchar,
	"default_wallpaper_id_grid" varchar,
	"starting_capacity" integer,
	"floor_tile_prefab" varchar
);
CREATE TABLE "slot" (
	"slot_id" integer primary key,
	"boutique_id" integer,
	"unlock_level" integer,
	"unlock_coin_cost" integer,
	"unlock_gem_cost" integer
);
CREATE TABLE "level_config" (
	"user_level" integer primary key,
	"require_xp" integer,
	"reward_coin" integer,
	"reward_gem" integer,
	"customers_per_minute" integer,
	"max_assist_cap" integer
);
CREATE TABLE "vip_level_config" (
	"vip_level" integer primary key,
	"require_points" integer,
	"unlocked" integer,
	"bundle_name" varchar,
	"bundle_level" integer,
	"user_extra_max_keys" integer,
	"extra_gacha_pick" integer,
	"faster_order_time" integer,
	"iap_currency_bought" integer,
	"design_price" integer,
	"look_item_prices" integer,
	"cleanup_bonus" integer,
	"faster_assist" integer,
	"more_assist" integer,
	"sold_bonus" integer,
	"tile_wall_prices" integer,
	"furniture_prices" integer,
	"quest_reward_xp" integer,
	"rack_table_capacity_prices" integer
);
CREATE TABLE "rush_slot" (
	"rush_slot_id" integer primary key,
	"seconds_left" integer,
	"required_gem" integer
);
CREATE TABLE "quick_sell" (
	"quick_sell_id" integer primary key,
	"estimate_seconds_left" integer,
	"required_gem" integer
);
CREATE TABLE "slide_bg" (
	"slide_bg_id" integer primary key,
	"image_path" varchar
);
CREATE TABLE "slideshow" (
	"slideshow_id" integer primary key,
	"code" varchar
);
CREATE TABLE "slide" (
	"slide_id" integer primary key,
	"slideshow_id" integer,
	"order" integer,
	"slide_bg_id" integer,
	"text" varchar
);
CREATE TABLE "quest" (
	"quest_id" integer primary key,
	"quest_event_id" integer,
	"title" varchar,
	"unlock_level" integer,
	"character_id" integer,
	"open_dialog_id" integer,
	"quest_event_hours" integer,
	"duration_hours" integer,
	"reward_coin" integer,
	"reward_gem" integer,
	"reward_xp" integer
);
CREATE TABLE "quest_event" (
	"quest_event_id" integer primary key,
	"display_name" varchar
);
CREATE TABLE "quest_prerequisite" (
	"quest_prerequisite_id" integer primary key,
	"quest_id" integer,
	"prerequisite_quest_id" integer
);
CREATE TABLE "task" (
	"task_id" integer primary key,
	"quest_id" integer,
	"task_type" varchar,
	"target_id" integer,
	"target_quantity" integer
);
CREATE TABLE "contest" (
	"contest_id" integer primary key,
	"title" varchar,
	"contest_type" varchar,
	"tip_image_path" varchar,
	"moodboard_path" varchar,
	"moodboard_icon_path" varchar,
	"fashion_path" varchar,
	"req_key" integer,
	"optional_zoom_level" integer,
	"optional_rotate_angle" integer,
	"base_percent" integer,
	"great_result_percent" integer,
	"reward_great_type" varchar,
	"reward_great_value" integer,
	"reward_item_name" varchar,
	"unlock_coins" integer,
	"unlock_gems" integer,
	"start_date" varchar,
	"enter_end_date" varchar,
	"vote_end_date" varchar,
	"average_voted_count" integer
);
CREATE TABLE "special_deal" (
	"special_deal_id" integer primary key,
	"sku" varchar,
	"deal_name" varchar,
	"deal_type" varchar,
	"coin_gain" integer,
	"gem_gain" integer,
	"vip_point" integer,
	"trigger_quest_id" integer,
	"min_bundle_level" integer,
	"seasonal_min_level" integer,
	"seasonal_start_time" varchar,
	"seasonal_end_time" varchar,
	"total_countdown_seconds" integer,
	"insert_chance" float,
	"variable_m" integer,
	"variable_n" integer,
	"thumbnail" varchar,
	"deal_image" varchar
);
CREATE TABLE "special_deal_content" (
	"special_deal_content_id" integer primary key,
	"content_type" integer,
	"content_deal_id" integer,
	"special_deal_id" integer,
	"unlock_type" varchar,
	"unlock_id" integer,
	"quantity" integer
);
CREATE TABLE "reward_deal_set" (
	"reward_deal_set_id" integer primary key,
	"display_name" varchar,
	"reward_deal_set_order" integer
);
CREATE TABLE "reward_deal_set_content" (
	"reward_deal_set_content_id" integer primary key,
	"reward_deal_set_id" integer,
	"content_type_name" varchar,
	"content_id" integer,
	"quantity" integer
);
CREATE TABLE "mystery_set" (
	"mystery_set_id" integer primary key,
	"display_name" varchar,
	"full_icon_path" varchar,
	"full_image_path" varchar,
	"unlock_level" integer,
	"reward_type_name" varchar,
	"reward_id" integer
);
CREATE TABLE "mystery_set_content" (
	"mystery_set_content_id" integer primary key,
	"mystery_set_id" integer,
	"content_type_name" varchar,
	"content_id" integer
);
CREATE TABLE "achievement" (
	"achievement_id" integer primary key,
	"code" varchar
);
CREATE TABLE "app_library_3d_layer_conflict" (
	"app_library_3d_layer_conflict_id" integer primary key,
	"layer" integer,
	"conflict_layer" integer
);
CREATE TABLE "animation" (
	"animation_id" integer primary key,
	"name" varchar
);
CREATE TABLE "bundle_download_info" (
	"bundle_download_info_id" integer primary key,
	"bundle_name" varchar
);
CREATE TABLE "event_notification" (
	"event_notification_id" integer primary key,
	"message" varchar,
	"fire_date" varchar
);
CREATE TABLE "product" (
	"product_id" integer primary key,
	"brand_id" integer,
	"item_id" integer,
	"category_id" integer,
	"props_id" integer,
	"product_behaviour_id" integer,
	"name" varchar,
	"furniture_type_id" integer,
	"furniture_type" varchar,
	"min_vip_level" integer,
	"unlock_level" integer,
	"unlock_quest_id" integer,
	"order_time" integer,
	"sell_price_per_piece" integer,
	"quantity" integer,
	"clean_up_coin_gain" integer,
	"clean_up_xp_gain" integer,
	"order_cost" integer,
	"gem_order_cost" integer,
	"order_xp_gain" integer,
	"customers_per_hour" integer,
	"offset_x" float,
	"offset_y" float,
	"offset_z" float,
	"rotation_x" float,
	"rotation_y" float,
	"rotation_z" float,
	"close_up_offset_x" float,
	"close_up_offset_y" float,
	"close_up_offset_z" float,
	"close_up_rotation_x" float,
	"close_up_rotation_y" float,
	"close_up_rotation_z" float,
	"boutique_id" integer,
	"design_cost" integer,
	"gem_design_cost" integer,
	"is_hidden" integer,
	"is_nux_early_item" integer,
	"quest_event_id" integer,
	"daily_limited_date" varchar,
	"expiry" varchar
);
CREATE TABLE "pose" (
	"pose_id" integer primary key,
	"face_animation_asset_id" integer,
	"body_animation_asset_id" integer,
	"deal_id" integer,
	"unlock_level" integer,
	"coin_cost" integer,
	"gem_cost" integer,
	"name" varchar,
	"is_hidden" integer,
	"unlock_quest_id" integer,
	"quest_event_id" integer
);
CREATE TABLE "expression" (
	"expression_id" integer primary key,
	"face_animation_asset_id" integer,
	"deal_id" integer,
	"unlock_level" integer,
	"coin_cost" integer,
	"gem_cost" integer,
	"name" varchar,
	"is_hidden" integer,
	"unlock_quest_id" integer,
	"quest_event_id" integer
);
CREATE TABLE "expand_boutique" (
	"expand_boutique_id" integer primary key,
	"boutique_id" integer,
	"boutique_level" integer,
	"boutique_prefab" varchar,
	"unlock_level" integer,
	"coin_cost" integer,
	"gem_cost" integer,
	"size_x" integer,
	"size_y" integer,
	"tiles_at_this_level" integer,
	"walls_at_this_level" integer
);
CREATE TABLE "customer_name" (
	"customer_name_id" integer primary key,
	"name" varchar
);
CREATE TABLE "feature_tag" (
	"feature_tag_id" integer primary key,
	"display_name" varchar
);
CREATE TABLE "country_bundle_level" (
	"country_code" varchar primary key,
	"bundle_level_ahead" integer
);
CREATE TABLE "occasions" (
	"occasion_id" integer primary key,
	"occasion_name" varchar,
	"level" integer,
	"starts_deactivated" integer,
	"boutiqueId" integer,
	"weight" integer,
	"occasion_reward_factor" integer,
	"icon_rgb" varchar,
	"unlock_quest_id" integer
);
CREATE TABLE "contest_requirement" (
	"contest_requirement_id" integer primary key,
	"contest_id" integer,
	"requirement_type" varchar,
	"quantity" integer,
	"need_unique" integer,
	"allow_reuse" integer,
	"dressup_quantity" integer,
	"boutique_id" integer,
	"boutique_id_or" integer,
	"message" varchar,
	"mannequin_id" integer,
	"meta_category_id" integer,
	"meta_category_id_or" integer
);
CREATE TABLE "contest_requirement_content" (
	"contest_requirement_content_id" integer primary key,
	"contest_requirement_id" integer,
	"label" varchar,
	"int_value" integer,
	"int_value_or" integer
);

INSERT INTO "brand" ("brand_id", "display_name", "order") VALUES
	(1, 'Maison Lune', 1),
	(2, 'Urban Thread', 2),
	(3, 'VIP Atelier', 3);
INSERT INTO "manufacturer" ("manufacturer_id", "display_name") VALUES
	(1, 'Atelier Wood'),
	(5, 'Tile Co');
INSERT INTO "meta_category" ("meta_category_id", "display_name") VALUES
	(1, 'Clothing'),
	(6, 'Accessories');
INSERT INTO "category" ("category_id", "parent_category_id", "display_name", "order", "unlock_level", "dressup_unlock_level", "can_dressup", "only_for_you", "ui_tab_group") VALUES
	(1, 0, 'Tops', 1, 1, NULL, 1, NULL, NULL),
	(2, 0, 'Bottoms', 2, 1, NULL, 1, NULL, NULL),
	(20, 0, 'Accessories', 3, 1, NULL, 1, NULL, NULL),
	(6, 20, 'Bags', 4, 2, NULL, 1, NULL, NULL),
	(9, 20, 'Purses', 5, 2, NULL, 1, NULL, NULL),
	(13, 0, 'Hair', 6, 1, NULL, 1, 1, NULL),
	(19, 0, 'Poses', 7, 1, NULL, 1, 1, NULL),
	(30, 0, 'Make-up', 8, 1, 2, 1, 1, 1),
	(48, 0, 'Expressions', 9, 1, NULL, 1, 1, NULL),
	(49, 0, 'Cute', 10, 1, NULL, 0, 1, NULL);
INSERT INTO "color_tag" ("color_tag_id", "display_name") VALUES
	(1, 'White'),
	(2, 'Blue'),
	(3, 'Light Blue');
INSERT INTO "feature_tag" ("feature_tag_id", "display_name") VALUES
	(1, 'Casual'),
	(2, 'Elegant'),
	(3, 'New');
INSERT INTO "item" ("item_id", "item_name", "brand_id", "category_id", "meta_category_id", "asset_type", "json_type", "efa_file_name", "template_package_file_name", "material_color_hd_pvretc1_package_file_name", "thumbnail", "deal_id", "is_award_item", "color_tag_id_1", "feature_tag_id_1", "feature_tag_id_6") VALUES
	(101, 'White T-shirt', 1, 1, 1, 'efa', NULL, '3DPackages/Items/item.101.efa', '3DPackages/Templates/template.101.efa', '3DPackages/Materials/material.101.hd.pvretc1.efa', 'Images/2x/Items/101.png', 0, 0, 1, 1, 0),
	(102, 'Denim Skirt', 2, 2, 1, 'efa', NULL, '3DPackages/Items/item.102.efa', '3DPackages/Templates/template.102.efa', '3DPackages/Materials/material.102.hd.pvretc1.efa', 'Images/2x/Items/102.png', 0, 0, 2, 1, 0),
	(103, 'Silk Blouse', 1, 1, 1, 'efa', NULL, '3DPackages/Items/item.103.efa', '3DPackages/Templates/template.103.efa', '3DPackages/Materials/material.103.hd.pvretc1.efa', 'Images/2x/Items/103.png', 0, 0, 3, 2, 3),
	(104, 'Leather Bag', 2, 6, 6, 'efa', NULL, '3DPackages/Items/item.104.efa', '3DPackages/Templates/template.104.efa', '3DPackages/Materials/material.104.hd.pvretc1.efa', 'Images/2x/Items/104.png', 0, 0, 0, 2, 0),
	(105, 'Pearl Purse', 3, 9, 6, 'efa', NULL, '3DPackages/Items/item.105.efa', '3DPackages/Templates/template.105.efa', '3DPackages/Materials/material.105.hd.pvretc1.efa', 'Images/2x/Items/105.png', 0, 0, 1, 2, 0),
	(106, 'Star Hat', 1, 20, 6, 'efa', NULL, '3DPackages/Items/item.106.efa', '3DPackages/Templates/template.106.efa', '3DPackages/Materials/material.106.hd.pvretc1.efa', 'Images/2x/Items/106.png', 1, 0, 0, 0, 0),
	(201, 'Black Hair', 1, 13, 1, 'json', 'hair', NULL, NULL, NULL, 'Images/2x/Items/201.png', 0, 0, 0, 0, 0),
	(202, 'Rose Lipstick', 1, 30, 1, 'json', 'material', NULL, NULL, NULL, 'Images/2x/Items/202.png', 0, 0, 0, 0, 0),
	(203, 'Wavy Hair', 2, 13, 1, 'json', 'hair', NULL, NULL, NULL, 'Images/2x/Items/203.png', 0, 0, 0, 0, 0),
	(301, 'Round Face', 1, 13, 1, 'json', 'face_shape', NULL, NULL, NULL, 'Images/2x/Items/301.png', 0, 0, 0, 0, 0),
	(401, 'Garden Dress', 1, 1, 1, 'efa', NULL, '3DPackages/Items/item.401.efa', '3DPackages/Templates/template.401.efa', '3DPackages/Materials/material.401.hd.pvretc1.efa', 'Images/2x/Items/401.png', 0, 1, 0, 2, 0);
INSERT INTO "props" ("props_id", "thumbnail", "feature_tag_id_1") VALUES
	(1, 'Images/2x/Props/1.png', 1);
INSERT INTO "product_behaviour" ("product_behaviour_id", "try_furniture_type_id") VALUES
	(1, 1),
	(2, 2);
INSERT INTO "product" ("product_id", "brand_id", "item_id", "category_id", "props_id", "product_behaviour_id", "name", "min_vip_level", "unlock_level", "unlock_quest_id", "order_time", "sell_price_per_piece", "quantity", "clean_up_coin_gain", "clean_up_xp_gain", "order_cost", "gem_order_cost", "order_xp_gain", "customers_per_hour", "boutique_id", "design_cost", "gem_design_cost", "is_hidden", "is_nux_early_item") VALUES
	(1, 1, 101, 1, 0, 1, 'White T-shirt', 0, 1, 0, 60, 20, 10, 5, 2, 50, 0, 5, 12, 1, 0, 0, 0, 0),
	(2, 2, 102, 2, 0, 1, 'Denim Skirt', 0, 1, 0, 60, 20, 10, 5, 2, 50, 0, 5, 12, 1, 100, 0, 0, 0),
	(3, 1, 103, 1, 0, 1, 'Silk Blouse', 0, 3, 0, 60, 20, 10, 5, 2, 50, 0, 5, 12, 1, 0, 5, 0, 0),
	(4, 2, 104, 6, 0, 2, 'Leather Bag', 0, 2, 0, 60, 20, 10, 5, 2, 50, 0, 5, 12, 1, 150, 0, 0, 0),
	(5, 3, 105, 9, 0, 2, 'Pearl Purse', 1, 1, 0, 60, 20, 10, 5, 2, 50, 0, 5, 12, 1, 0, 8, 0, 0),
	(6, 1, 106, 20, 0, 1, 'Star Hat', 0, 1, 0, 60, 20, 10, 5, 2, 50, 0, 5, 12, 1, 0, 4, 0, 0),
	(7, 1, 0, 70, 1, 2, 'Shop Mirror', 0, 1, 0, 60, 20, 10, 5, 2, 50, 0, 5, 12, 1, 80, 0, 0, 0);
INSERT INTO "you_customization" ("you_customization_id", "item_id", "name", "unlock_level", "coin_cost", "gem_cost") VALUES
	(1, 201, 'Black Hair', 1, NULL, NULL),
	(2, 202, 'Rose Lipstick', 1, 150, NULL),
	(3, 203, 'Wavy Hair', 4, NULL, 10);
INSERT INTO "pose" ("pose_id", "face_animation_asset_id", "body_animation_asset_id", "unlock_level", "coin_cost", "name") VALUES
	(1, 0, 30, 1, NULL, 'Stand'),
	(2, 0, 31, 2, 100, 'Wave');
INSERT INTO "expression" ("expression_id", "face_animation_asset_id", "unlock_level", "gem_cost", "name") VALUES
	(1, 40, 1, NULL, 'Smile'),
	(2, 41, 1, 3, 'Wink');
INSERT INTO "animation" ("animation_id", "name") VALUES
	(30, 'stand'),
	(31, 'wave'),
	(40, 'smile'),
	(41, 'wink');
INSERT INTO "character" ("character_id", "name", "display_name", "character_type", "character_thumbnail", "spawn_level", "unlock_level", "boutique_id", "start_deactivated") VALUES
	(1, 'you', 'You', 'staff', 'Images/2x/Characters/1.png', 1, 1, 1, NULL),
	(2, 'mia', 'Mia', 'customer', 'Images/2x/Characters/2.png', 1, 1, 1, NULL),
	(3, 'leo', 'Leo', 'customer', 'Images/2x/Characters/3.png', 1, 1, 1, 1),
	(4, 'ava', 'Ava', 'unique customer', 'Images/2x/Characters/4.png', 3, 3, 1, NULL),
	(5, 'nora', 'Nora', 'staff', 'Images/2x/Characters/5.png', 1, 1, 1, NULL),
	(190, 'you_b', 'You', 'staff', 'Images/2x/Characters/190.png', 1, 1, 1, NULL);
INSERT INTO "character_item" ("character_item_id", "character_id", "item_id") VALUES
	(1, 1, 101),
	(2, 1, 102),
	(3, 1, 201),
	(4, 2, 101),
	(5, 2, 301),
	(6, 3, 102),
	(7, 5, 103),
	(8, 190, 103),
	(9, 190, 203);
INSERT INTO "customer_name" ("customer_name_id", "name") VALUES
	(1, 'Mia'),
	(2, 'Leo'),
	(3, 'Ava');
INSERT INTO "style_tag" ("style_tag_id", "object_type", "object_id", "display_name") VALUES
	(1, 'character', 2, 'casual'),
	(2, 'product', 1, 'casual'),
	(3, 'product', 3, 'elegant'),
	(4, 'furniture', 1, 'modern');
INSERT INTO "occasions" ("occasion_id", "occasion_name", "level", "boutiqueId", "weight", "occasion_reward_factor", "icon_rgb") VALUES
	(1, 'Party', 1, 1, 1, 1, 'FF8800');
INSERT INTO "furniture_type" ("furniture_type_id", "display_name", "min_unlock_level") VALUES
	(1, 'Racks', 1),
	(2, 'Tables', 1),
	(8, 'Mannequins', 2),
	(9, 'Floor tiles', 1),
	(10, 'Wallpapers', 1);
INSERT INTO "furniture" ("furniture_id", "furniture_name", "display_name", "furniture_type_id", "manufacturer_id", "thumbnail", "streaming_bundle_ggl", "streaming_bundle_path", "coin_cost", "gem_cost", "xp_gain", "unlock_level", "max_qty", "max_qty_gem_unlock_cost", "price_escalate_factor", "deal_id") VALUES
	(1, 'rack_basic', 'Basic Rack', 1, 1, 'Furniture/icon/1.png', 'rack_basic.ggl.assetbundle', '3DPackages/Furniture/rack_basic.unity3d', 100, NULL, 5, 1, 5, NULL, 1.5, NULL),
	(2, 'table_basic', 'Basic Table', 2, 1, 'Furniture/icon/2.png', 'table_basic.ggl.assetbundle', '3DPackages/Furniture/table_basic.unity3d', 120, NULL, 5, 1, NULL, NULL, NULL, NULL),
	(3, 'mannequin_basic', 'Mannequin', 8, 1, 'Furniture/icon/3.png', 'mannequin_basic.ggl.assetbundle', '3DPackages/Furniture/mannequin_basic.unity3d', 200, NULL, 10, 2, 2, 20, NULL, NULL),
	(4, 'rack_gold', 'Golden Rack', 1, 1, 'Furniture/icon/4.png', 'rack_gold.ggl.assetbundle', '3DPackages/Furniture/rack_gold.unity3d', NULL, 10, 20, 5, NULL, NULL, NULL, 1);
INSERT INTO "furniture_color" ("furniture_color_id", "furniture_id", "display_name") VALUES
	(1, 1, 'Oak'),
	(2, 1, 'White'),
	(3, 2, 'Oak'),
	(4, 3, 'Silver'),
	(5, 4, 'Gold');
INSERT INTO "furniture_level_limit" ("furniture_level_limit_id", "furniture_id", "user_level", "max_qty") VALUES
	(1, 1, 1, 2),
	(2, 1, 5, 4);
INSERT INTO "mannequin_setting" ("mannequin_setting_id", "furniture_id", "list_type", "definition_type", "definition_id") VALUES
	(1, 3, 'white', 'category', 1),
	(2, 3, 'white', 'category', 2);
INSERT INTO "boutique" ("boutique_id", "display_name", "boutique_name_short", "dressup_screen", "unlock_level", "default_floor_tile_id_grid", "default_wallpaper_id_grid", "starting_capacity", "floor_tile_prefab") VALUES
	(1, 'Downtown Boutique', 'downtown', 'DressupBg_Downtown', 1, '1,1,1,1,1,1', '1,1,1,1', 4, 'floortiles_downtown'),
	(2, 'Seaside Boutique', 'seaside', 'DressupBg_Seaside', 6, '3,3,3,3,3,3', '3,3,3,3', 3, 'floortiles_seaside');
INSERT INTO "boutique_default_furniture" ("boutique_default_furniture_id", "boutique_id", "furniture_id", "furniture_color_id", "position_x", "position_z", "rotation_y") VALUES
	(1, 1, 1, 1, 2.0, 3.0, 0.0),
	(2, 1, 1, 2, 4.0, 3.0, 0.0),
	(3, 1, 2, 3, 3.0, 5.0, 90.0);
INSERT INTO "expand_boutique" ("expand_boutique_id", "boutique_id", "boutique_level", "boutique_prefab", "unlock_level", "coin_cost", "gem_cost", "size_x", "size_y", "tiles_at_this_level", "walls_at_this_level") VALUES
	(1, 1, 1, 'boutique_downtown_1', 1, NULL, NULL, 6, 6, 36, 12),
	(2, 1, 2, 'boutique_downtown_2', 3, 1000, NULL, 8, 8, 64, 16),
	(3, 1, 3, 'boutique_downtown_3', 6, NULL, 20, 10, 10, 100, 20),
	(4, 2, 1, 'boutique_seaside_1', 6, NULL, NULL, 6, 6, 36, 12);
INSERT INTO "wallpaper" ("wallpaper_id", "boutique_id", "display_name", "thumbnail", "streaming_bundle_ggl", "streaming_bundle_path", "coin_cost", "gem_cost", "unlock_level", "color_tag_id_1") VALUES
	(1, 0, 'Cream Stripes', 'Wallpaper/icon/1.png', 'wallpaper_1.ggl.assetbundle', '3DPackages/Wallpaper/wallpaper_1.unity3d', 50, NULL, 1, NULL),
	(2, 1, 'Rose Damask', 'Wallpaper/icon/2.png', 'wallpaper_2.ggl.assetbundle', '3DPackages/Wallpaper/wallpaper_2.unity3d', NULL, 5, 3, 1),
	(3, 2, 'Blue Tiles', 'Wallpaper/icon/3.png', 'wallpaper_3.ggl.assetbundle', '3DPackages/Wallpaper/wallpaper_3.unity3d', 80, NULL, 6, 2);
INSERT INTO "floor_tile" ("floor_tile_id", "boutique_id", "display_name", "thumbnail", "tile_order", "coin_cost", "gem_cost", "unlock_level") VALUES
	(1, 1, 'Oak Parquet', 'FloorTile/icon/1.png', 1, 20, NULL, 1),
	(2, 1, 'Marble', 'FloorTile/icon/2.png', 2, NULL, 2, 4),
	(3, 2, 'Terrazzo', 'FloorTile/icon/3.png', 1, 30, NULL, 6);
INSERT INTO "slot" ("slot_id", "boutique_id", "unlock_level", "unlock_coin_cost") VALUES
	(1, 1, 1, NULL),
	(2, 1, 1, NULL),
	(3, 1, 1, 500),
	(4, 1, 2, NULL),
	(5, 2, 6, NULL);
INSERT INTO "level_config" ("user_level", "require_xp", "reward_coin", "reward_gem", "customers_per_minute", "max_assist_cap") VALUES
	(1, 100, 1000, 20, 4, 5),
	(2, 250, 200, 2, 5, 6),
	(3, 500, 300, 3, 6, 7),
	(4, 900, 400, 4, 7, 8),
	(5, 1500, 500, 5, 8, 9);
INSERT INTO "vip_level_config" ("vip_level", "require_points", "unlocked", "bundle_name", "bundle_level", "user_extra_max_keys", "extra_gacha_pick", "faster_order_time", "iap_currency_bought", "design_price", "look_item_prices", "cleanup_bonus", "faster_assist", "more_assist", "sold_bonus", "tile_wall_prices", "furniture_prices", "quest_reward_xp", "rack_table_capacity_prices") VALUES
	(0, 100, 1, '', 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0),
	(1, 300, 1, 'VIP Bronze', 2, 1, 1, 10, 10, 10, 10, 10, 10, 20, 10, 10, 10, 10, 10),
	(2, 1000, 1, 'VIP Silver', 3, 2, 2, 20, 20, 20, 20, 20, 20, 40, 20, 20, 20, 20, 20),
	(3, 3000, 0, 'VIP Gold', 4, 3, 3, 30, 30, 30, 30, 30, 30, 60, 30, 30, 30, 30, 30);
INSERT INTO "rush_slot" ("rush_slot_id", "seconds_left", "required_gem") VALUES
	(1, 60, 1),
	(2, 600, 3),
	(3, 3600, 8),
	(4, 86400, 20);
INSERT INTO "quick_sell" ("quick_sell_id", "estimate_seconds_left", "required_gem") VALUES
	(1, 60, 1),
	(2, 3600, 5),
	(3, 86400, 15);
INSERT INTO "slide_bg" ("slide_bg_id", "image_path") VALUES
	(1, 'Images/2x/Slides/bg1.png');
INSERT INTO "slideshow" ("slideshow_id", "code") VALUES
	(1, 'intro');
INSERT INTO "slide" ("slide_id", "slideshow_id", "order", "slide_bg_id", "text") VALUES
	(1, 1, 1, 1, 'Welcome to your boutique!'),
	(2, 1, 2, 1, 'Order products to fill your racks.');
INSERT INTO "quest_event" ("quest_event_id", "display_name") VALUES
	(8, 'Spring Event'),
	(23, 'Summer Event');
INSERT INTO "quest" ("quest_id", "quest_event_id", "title", "unlock_level", "character_id", "open_dialog_id", "quest_event_hours", "duration_hours", "reward_coin", "reward_gem", "reward_xp") VALUES
	(1, NULL, 'First Order', 1, 5, 1, NULL, NULL, 100, NULL, 20),
	(2, NULL, 'Dress Up', 1, NULL, NULL, NULL, NULL, NULL, 2, 20),
	(801, 8, 'Spring Looks', 1, NULL, NULL, 72, NULL, 300, NULL, NULL),
	(2301, 23, 'Summer Looks', 1, NULL, NULL, 48, NULL, 300, NULL, NULL),
	(6225, NULL, 'Weekend Rush', 2, NULL, NULL, NULL, 48, NULL, 5, NULL),
	(6364, NULL, 'Daily Rush', 2, NULL, NULL, NULL, 24, NULL, 3, NULL);
INSERT INTO "quest_prerequisite" ("quest_prerequisite_id", "quest_id", "prerequisite_quest_id") VALUES
	(1, 2, 1);
INSERT INTO "task" ("task_id", "quest_id", "task_type", "target_quantity") VALUES
	(1, 1, '1', 1),
	(2, 2, '34', 3),
	(3, 6225, '1', 5);
INSERT INTO "contest" ("contest_id", "title", "contest_type", "tip_image_path", "moodboard_path", "moodboard_icon_path", "fashion_path", "req_key", "base_percent", "great_result_percent", "reward_great_type", "reward_great_value", "reward_item_name", "unlock_gems", "start_date", "enter_end_date", "vote_end_date", "average_voted_count") VALUES
	(1, 'Summer Garden Party', 'fashion', 'Contests/1/tip.png', 'Contests/1/moodboard.png', 'Contests/1/moodboard_icon.png', 'Contests/1/fashion.png', 1, 50, 80, 'item', 401, 'Garden Dress', 15, '2020-01-01T00:00:00.000', '2099-01-01T00:00:00.000', '2099-01-08T00:00:00.000', 0);
INSERT INTO "contest_requirement" ("contest_requirement_id", "contest_id", "requirement_type", "quantity", "dressup_quantity", "message") VALUES
	(1, 1, 'wear_category', 1, 1, 'Wear a top');
INSERT INTO "contest_requirement_content" ("contest_requirement_content_id", "contest_requirement_id", "label", "int_value") VALUES
	(1, 1, 'category', 1);
INSERT INTO "special_deal" ("special_deal_id", "sku", "deal_name", "deal_type", "coin_gain", "gem_gain", "vip_point", "trigger_quest_id", "min_bundle_level", "seasonal_min_level", "total_countdown_seconds", "insert_chance", "thumbnail", "deal_image") VALUES
	(1, 'deal.starter_pack', 'Starter Pack', 'special_deal', 5000, 50, 100, 1, 1, NULL, 86400, 1.0, 'SpecialDeals/1/icon.png', 'SpecialDeals/1/image.png'),
	(2, 'deal.summer_sale', 'Summer Sale', 'seasonal_deal', NULL, 30, 50, NULL, 1, 2, 43200, 0.5, 'SpecialDeals/2/icon.png', 'SpecialDeals/2/image.png');
INSERT INTO "special_deal_content" ("special_deal_content_id", "content_type", "content_deal_id", "special_deal_id", "unlock_type", "unlock_id", "quantity") VALUES
	(1, 0, 1, 1, 'item', 106, 1),
	(2, 0, 1, 1, 'furniture', 4, 2),
	(3, 1, 1, NULL, 'item', 105, 1),
	(4, 1, 1, NULL, 'furniture', 3, 1),
	(5, 0, 2, 2, 'wallpaper', 2, 1);
INSERT INTO "reward_deal_set" ("reward_deal_set_id", "display_name", "reward_deal_set_order") VALUES
	(10, 'Welcome Gifts', 1),
	(20, 'Loyalty Gifts', 2);
INSERT INTO "reward_deal_set_content" ("reward_deal_set_content_id", "reward_deal_set_id", "content_type_name", "content_id", "quantity") VALUES
	(1, 10, 'item', 103, 1),
	(2, 10, 'furniture', 2, 1),
	(3, 20, 'floor_tile', 2, 1);
INSERT INTO "mystery_set" ("mystery_set_id", "display_name", "full_icon_path", "full_image_path", "unlock_level", "reward_type_name", "reward_id") VALUES
	(1, 'Starry Night', 'Mystery/1/icon.png', 'Mystery/1/image.png', 2, 'pose', 2);
INSERT INTO "mystery_set_content" ("mystery_set_content_id", "mystery_set_id", "content_type_name", "content_id") VALUES
	(1, 1, 'item', 203),
	(2, 1, 'wallpaper', 3);
INSERT INTO "general_config" ("key", "value") VALUES
	('MysteryBoxPickPerPeriodBase', '3'),
	('MysteryBoxExtraForWeekend', '2'),
	('SocialJoinClubLevel', '10');
INSERT INTO "country_bundle_level" ("country_code", "bundle_level_ahead") VALUES
	('US', 10);
INSERT INTO "achievement" ("achievement_id", "code") VALUES
	(1, 'first_order');
INSERT INTO "app_library_3d_layer_conflict" ("app_library_3d_layer_conflict_id", "layer", "conflict_layer") VALUES
	(1, 1, 2);
INSERT INTO "bundle_download_info" ("bundle_download_info_id", "bundle_name") VALUES
	(1, 'level_1');
INSERT INTO "event_notification" ("event_notification_id", "message") VALUES
	(1, 'New items arrived in your boutique!');
