-- JalveRel バグ管理 データベースのスキーマと初期データ (SQL Server / T-SQL)
-- 文字コード UTF-8。文字列の長さは Shift-JIS のバイト数 (ライブラリの検証と同じ) です。
-- ID はすべてライブラリが max + 1 で採番するため IDENTITY は使いません。

-- ユーザー
CREATE TABLE users (
	user_no int NOT NULL,
	user_id varchar(32) NULL,
	password varchar(64) NULL,
	user_name varchar(64) NULL,
	permission_id smallint NULL,
	page_size smallint NULL,
	new_window char(1) NULL,
	project_id smallint NULL,
	buglist_items varchar(128) NULL,
	CONSTRAINT pk_users PRIMARY KEY (user_no)
);

-- プロジェクト (参加ユーザーごとに 1 行。user_no = -1 の行はプロジェクト自身の行)
CREATE TABLE project (
	project_id smallint NOT NULL,
	user_no int NOT NULL,
	project_name varchar(64) NULL,
	CONSTRAINT pk_project PRIMARY KEY (project_id, user_no)
);

-- プログラム
CREATE TABLE program (
	project_id smallint NOT NULL,
	program_id int NOT NULL,
	program_name varchar(32) NULL,
	memo varchar(256) NULL,
	CONSTRAINT pk_program PRIMARY KEY (project_id, program_id)
);

-- バグ票
CREATE TABLE bug (
	project_id smallint NOT NULL,
	bug_id int NOT NULL,
	find_date datetime NULL,
	program_id int NULL,
	version varchar(16) NULL,
	component varchar(32) NULL,
	summary varchar(200) NULL,
	detail varchar(2000) NULL,
	finder int NULL,
	priority_id smallint NULL,
	status_id smallint NULL,
	relation_bug varchar(64) NULL,
	carer int NULL,
	deadline datetime NULL,
	cause varchar(500) NULL,
	care_detail varchar(500) NULL,
	care_clocking real NULL,
	care_date datetime NULL,
	ok_flg char(1) NULL,
	checker int NULL,
	check_date datetime NULL,
	comment varchar(500) NULL,
	last_update datetime NULL,
	CONSTRAINT pk_bug PRIMARY KEY (project_id, bug_id)
);

-- 添付ファイル
CREATE TABLE attachment (
	project_id smallint NOT NULL,
	bug_id int NOT NULL,
	seq_no smallint NOT NULL,
	attachment_name varchar(256) NULL,
	attachment_type varchar(128) NULL,
	attachment image NULL,
	CONSTRAINT pk_attachment PRIMARY KEY (project_id, bug_id, seq_no)
);

-- リリース (program_id = -1 はプロジェクト全体。同じバージョンの二重登録はキー違反 2627)
CREATE TABLE release (
	project_id smallint NOT NULL,
	program_id int NOT NULL,
	version varchar(16) NOT NULL,
	release_date datetime NULL,
	releaser int NULL,
	comment varchar(100) NULL,
	CONSTRAINT pk_release PRIMARY KEY (project_id, program_id, version)
);

-- 優先度
CREATE TABLE priority (
	priority_id smallint NOT NULL,
	priority_name varchar(32) NULL,
	memo varchar(128) NULL,
	CONSTRAINT pk_priority PRIMARY KEY (priority_id)
);

-- 状態
CREATE TABLE status (
	status_id smallint NOT NULL,
	status_name varchar(32) NULL,
	memo varchar(128) NULL,
	CONSTRAINT pk_status PRIMARY KEY (status_id)
);

-- 権限 (enabled: 0 不可, 1 可 (書込みコントロール), 2 可 (その他のコントロール))
CREATE TABLE permission (
	permission_id smallint NOT NULL,
	form_id varchar(32) NOT NULL,
	ctrl_id varchar(32) NOT NULL,
	permission_name varchar(32) NULL,
	form_name varchar(64) NULL,
	ctrl_name varchar(64) NULL,
	memo varchar(128) NULL,
	enabled smallint NULL,
	write_ctrl char(1) NULL,
	CONSTRAINT pk_permission PRIMARY KEY (permission_id, form_id, ctrl_id)
);

-- 初期データ: 優先度
INSERT INTO priority(priority_id, priority_name, memo) VALUES (1, '要望', '機能追加・改善の要望');
INSERT INTO priority(priority_id, priority_name, memo) VALUES (2, '小欠陥', '使用に影響しない軽微な欠陥');
INSERT INTO priority(priority_id, priority_name, memo) VALUES (3, '中欠陥', '回避策のある欠陥');
INSERT INTO priority(priority_id, priority_name, memo) VALUES (4, '大欠陥', '回避策のない欠陥');
INSERT INTO priority(priority_id, priority_name, memo) VALUES (5, '重大', '業務が止まる欠陥');
INSERT INTO priority(priority_id, priority_name, memo) VALUES (6, '極めて重大', 'データを損なう欠陥');

-- 初期データ: 状態 (1 は登録時、4 で対処日時、5 で確認日時が記録される)
INSERT INTO status(status_id, status_name, memo) VALUES (1, '新規', '未着手');
INSERT INTO status(status_id, status_name, memo) VALUES (2, '調査中', '原因を調査している');
INSERT INTO status(status_id, status_name, memo) VALUES (3, '対処中', '修正している');
INSERT INTO status(status_id, status_name, memo) VALUES (4, '対処済', '修正が終わった');
INSERT INTO status(status_id, status_name, memo) VALUES (5, '確認済', '修正を確認した');

-- 初期データ: 管理者 (ユーザーID admin、パスワード admin。password はソルトと PBKDF2-SHA256 のハッシュ)
INSERT INTO users(user_no, user_id, password, user_name, permission_id, page_size, new_window, buglist_items) VALUES (1, 'admin', 'ica2QxkjGcahhTuCnE9OodBOzXavc3R8eRDQ6p+qjKtQFLt+I6EQLKf5NWXXD5cD', '管理者', 1, 10, '0', '1,2,3,4,5,6,7,8');

-- 初期データ: 権限 (1 管理者: すべて可、2 一般: メンテナンス画面の書込みコントロールは不可)
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'AddBug', 'pnlForm', '管理者', 'バグ登録', '入力フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'AddBug', 'btnEntry', '管理者', 'バグ登録', '登録ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'AddBug', 'btnEntry2', '管理者', 'バグ登録', '登録ボタン(下)', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'AddBug', 'btnEditAttach', '管理者', 'バグ登録', '添付ファイル編集ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'AddBug', 'btnClear', '管理者', 'バグ登録', 'クリアボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'AddBug', 'btnClear2', '管理者', 'バグ登録', 'クリアボタン(下)', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'BugDetail', 'pnlForm', '管理者', 'バグ詳細', '入力フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'BugDetail', 'btnOK', '管理者', 'バグ詳細', '更新ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'BugDetail', 'btnOK2', '管理者', 'バグ詳細', '更新ボタン(下)', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'BugDetail', 'btnEditAttach', '管理者', 'バグ詳細', '添付ファイル編集ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'BugDetail', 'btnCancel', '管理者', 'バグ詳細', 'キャンセルボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'BugDetail', 'btnCancel2', '管理者', 'バグ詳細', 'キャンセルボタン(下)', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'BugGraph', 'pnlForm', '管理者', 'バグ曲線', '表示フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'BugGraph', 'drpProgram', '管理者', 'バグ曲線', 'プログラム選択', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'BugList', 'pnlForm', '管理者', 'バグ一覧', '一覧フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'BugList', 'btnExpXls', '管理者', 'バグ一覧', 'Excel出力ボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'BugList', 'btnExpXls2', '管理者', 'バグ一覧', 'Excel出力ボタン(下)', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'BugList', 'btnRefresh', '管理者', 'バグ一覧', '再表示ボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'BugList', 'btnRefresh2', '管理者', 'バグ一覧', '再表示ボタン(下)', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'Import', 'pnlForm', '管理者', 'インポート', '入力フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'Import', 'btnExec', '管理者', 'インポート', '実行ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'Import', 'btnExec2', '管理者', 'インポート', '実行ボタン(下)', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'NewRelease', 'pnlForm', '管理者', '新規リリース', '入力フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'NewRelease', 'btnEntry', '管理者', '新規リリース', '登録ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'NewRelease', 'btnEntry2', '管理者', '新規リリース', '登録ボタン(下)', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'NewRelease', 'btnClear', '管理者', '新規リリース', 'クリアボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'NewRelease', 'btnClear2', '管理者', '新規リリース', 'クリアボタン(下)', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'PmsMainte', 'pnlForm', '管理者', '権限メンテナンス', '入力フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'PmsMainte', 'btnOK', '管理者', '権限メンテナンス', '登録ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'PmsMainte', 'btnOK2', '管理者', '権限メンテナンス', '登録ボタン(下)', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'PmsMainte', 'btnCancel', '管理者', '権限メンテナンス', 'キャンセルボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'PmsMainte', 'btnCancel2', '管理者', '権限メンテナンス', 'キャンセルボタン(下)', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'PrgMainte', 'pnlForm', '管理者', 'プログラムメンテナンス', '入力フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'PrgMainte', 'btnAddLine', '管理者', 'プログラムメンテナンス', '追加ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'PrgMainte', 'btnAddLine2', '管理者', 'プログラムメンテナンス', '追加ボタン(下)', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'PrjMainte', 'pnlForm', '管理者', 'プロジェクトメンテナンス', '入力フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'PrjMainte', 'btnAddLine', '管理者', 'プロジェクトメンテナンス', '追加ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'PrjMainte', 'btnAddLine2', '管理者', 'プロジェクトメンテナンス', '追加ボタン(下)', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'ReleaseLog', 'pnlForm', '管理者', 'リリースログ', '一覧フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'ReleaseLog', 'btnDiff', '管理者', 'リリースログ', '差分表示ボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'ReleaseLog', 'btnDiff2', '管理者', 'リリースログ', '差分表示ボタン(下)', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'SumManHour', 'pnlForm', '管理者', '工数集計', '表示フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'SumManHour', 'drpKubun', '管理者', '工数集計', '集計区分選択', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'UserList', 'btnOK', '管理者', 'プロジェクト参加ユーザー', '登録ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'UserList', 'btnClear', '管理者', 'プロジェクト参加ユーザー', 'クリアボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'UserList', 'btnCancel', '管理者', 'プロジェクト参加ユーザー', 'キャンセルボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'UserMainte', 'pnlForm', '管理者', 'ユーザーメンテナンス', '入力フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'UserMainte', 'btnAddLine', '管理者', 'ユーザーメンテナンス', '追加ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (1, 'UserMainte', 'btnAddLine2', '管理者', 'ユーザーメンテナンス', '追加ボタン(下)', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'AddBug', 'pnlForm', '一般', 'バグ登録', '入力フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'AddBug', 'btnEntry', '一般', 'バグ登録', '登録ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'AddBug', 'btnEntry2', '一般', 'バグ登録', '登録ボタン(下)', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'AddBug', 'btnEditAttach', '一般', 'バグ登録', '添付ファイル編集ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'AddBug', 'btnClear', '一般', 'バグ登録', 'クリアボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'AddBug', 'btnClear2', '一般', 'バグ登録', 'クリアボタン(下)', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'BugDetail', 'pnlForm', '一般', 'バグ詳細', '入力フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'BugDetail', 'btnOK', '一般', 'バグ詳細', '更新ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'BugDetail', 'btnOK2', '一般', 'バグ詳細', '更新ボタン(下)', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'BugDetail', 'btnEditAttach', '一般', 'バグ詳細', '添付ファイル編集ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'BugDetail', 'btnCancel', '一般', 'バグ詳細', 'キャンセルボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'BugDetail', 'btnCancel2', '一般', 'バグ詳細', 'キャンセルボタン(下)', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'BugGraph', 'pnlForm', '一般', 'バグ曲線', '表示フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'BugGraph', 'drpProgram', '一般', 'バグ曲線', 'プログラム選択', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'BugList', 'pnlForm', '一般', 'バグ一覧', '一覧フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'BugList', 'btnExpXls', '一般', 'バグ一覧', 'Excel出力ボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'BugList', 'btnExpXls2', '一般', 'バグ一覧', 'Excel出力ボタン(下)', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'BugList', 'btnRefresh', '一般', 'バグ一覧', '再表示ボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'BugList', 'btnRefresh2', '一般', 'バグ一覧', '再表示ボタン(下)', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'Import', 'pnlForm', '一般', 'インポート', '入力フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'Import', 'btnExec', '一般', 'インポート', '実行ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'Import', 'btnExec2', '一般', 'インポート', '実行ボタン(下)', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'NewRelease', 'pnlForm', '一般', '新規リリース', '入力フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'NewRelease', 'btnEntry', '一般', '新規リリース', '登録ボタン', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'NewRelease', 'btnEntry2', '一般', '新規リリース', '登録ボタン(下)', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'NewRelease', 'btnClear', '一般', '新規リリース', 'クリアボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'NewRelease', 'btnClear2', '一般', '新規リリース', 'クリアボタン(下)', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'PmsMainte', 'pnlForm', '一般', '権限メンテナンス', '入力フォーム', '書込み', 0, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'PmsMainte', 'btnOK', '一般', '権限メンテナンス', '登録ボタン', '書込み', 0, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'PmsMainte', 'btnOK2', '一般', '権限メンテナンス', '登録ボタン(下)', '書込み', 0, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'PmsMainte', 'btnCancel', '一般', '権限メンテナンス', 'キャンセルボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'PmsMainte', 'btnCancel2', '一般', '権限メンテナンス', 'キャンセルボタン(下)', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'PrgMainte', 'pnlForm', '一般', 'プログラムメンテナンス', '入力フォーム', '書込み', 0, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'PrgMainte', 'btnAddLine', '一般', 'プログラムメンテナンス', '追加ボタン', '書込み', 0, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'PrgMainte', 'btnAddLine2', '一般', 'プログラムメンテナンス', '追加ボタン(下)', '書込み', 0, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'PrjMainte', 'pnlForm', '一般', 'プロジェクトメンテナンス', '入力フォーム', '書込み', 0, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'PrjMainte', 'btnAddLine', '一般', 'プロジェクトメンテナンス', '追加ボタン', '書込み', 0, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'PrjMainte', 'btnAddLine2', '一般', 'プロジェクトメンテナンス', '追加ボタン(下)', '書込み', 0, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'ReleaseLog', 'pnlForm', '一般', 'リリースログ', '一覧フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'ReleaseLog', 'btnDiff', '一般', 'リリースログ', '差分表示ボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'ReleaseLog', 'btnDiff2', '一般', 'リリースログ', '差分表示ボタン(下)', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'SumManHour', 'pnlForm', '一般', '工数集計', '表示フォーム', '書込み', 1, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'SumManHour', 'drpKubun', '一般', '工数集計', '集計区分選択', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'UserList', 'btnOK', '一般', 'プロジェクト参加ユーザー', '登録ボタン', '書込み', 0, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'UserList', 'btnClear', '一般', 'プロジェクト参加ユーザー', 'クリアボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'UserList', 'btnCancel', '一般', 'プロジェクト参加ユーザー', 'キャンセルボタン', '', 2, '0');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'UserMainte', 'pnlForm', '一般', 'ユーザーメンテナンス', '入力フォーム', '書込み', 0, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'UserMainte', 'btnAddLine', '一般', 'ユーザーメンテナンス', '追加ボタン', '書込み', 0, '1');
INSERT INTO permission(permission_id, form_id, ctrl_id, permission_name, form_name, ctrl_name, memo, enabled, write_ctrl) VALUES (2, 'UserMainte', 'btnAddLine2', '一般', 'ユーザーメンテナンス', '追加ボタン(下)', '書込み', 0, '1');
