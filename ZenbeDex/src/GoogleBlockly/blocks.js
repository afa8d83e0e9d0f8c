/**
 * The drone blocks of 小鸟飞飞图形化编程任务软件 and their Python and JavaScript code.
 * Python: the gtrms calls FlightModel sends, without the waitable argument, e.g. take_off(f1, 100).
 * JavaScript: the same program calling the bound C# object CSharp (BlocklyFunctionsViewModel), each call awaited.
 * Needs the globals Blockly, python (pythonGenerator) and javascript (javascriptGenerator).
 */
'use strict';

/** The flights offered by every drone block: [name, codename], kept by addFlight/removeFlight. */
var flights = [];

function flightOptions() {
  return flights.length ? flights.map(function (f) { return [f[0], f[1]]; }) : [['无飞行器', 'f0']];
}

var DIRECTIONS = [['前', 'front'], ['后', 'back'], ['左', 'left'], ['右', 'right']];
var COLORS = [['红色', '#FF0000'], ['橙色', '#FF8000'], ['黄色', '#FFFF00'], ['绿色', '#00FF00'],
  ['青色', '#00FFFF'], ['蓝色', '#0000FF'], ['紫色', '#FF00FF'], ['白色', '#FFFFFF']];
var ON_OFF = [['开', '1'], ['关', '0']];

/**
 * One entry a block: type, label, C# method (camelCase as CefSharp names it), Python function, colour, arguments.
 * An argument is [NAME, label, kind, default]: kind 'number' is a value input, 'text' a text field,
 * an array a dropdown. read: a value block. raw: its fields go into the Python unquoted.
 * py(flight, args): the Python where it is not type(flight, args...).
 */
var DRONE_BLOCKS = [
  { type: 'arm', label: '解锁', method: 'arm', colour: 20 },
  { type: 'disarm', label: '上锁', method: 'disarm', colour: 20 },
  { type: 'take_off', label: '起飞', method: 'take_off', colour: 20, args: [['HEIGHT', '高度(cm)', 'number', 100]] },
  { type: 'land', label: '降落', method: 'land', colour: 20 },
  { type: 'force_disarm', label: '强制上锁', method: 'force_disarm', colour: 20 },
  { type: 'set_h_vel', label: '设置水平速度', method: 'set_h_vel', colour: 45,
    args: [['VELOCITY', '速度(cm/s)', 'number', 100], ['SCALE', '系数(%)', 'number', 100]] },
  { type: 'set_v_vel', label: '设置垂直速度', method: 'set_v_vel', colour: 45, args: [['VELOCITY', '速度(cm/s)', 'number', 100]] },
  { type: 'set_angular_vel', label: '设置角速度', method: 'set_angular_vel', colour: 45, args: [['VELOCITY', '速度(度/s)', 'number', 45]] },
  { type: 'yawed_base_nose', label: '旋转机头', method: 'yawed_base_nose', colour: 45, args: [['ANGLE', '角度', 'number', 90]] },
  { type: 'move', label: '移动', method: 'move', colour: 65,
    args: [['X', 'x(cm)', 'number', 0], ['Y', 'y(cm)', 'number', 0], ['Z', 'z(cm)', 'number', 0]] },
  { type: 'move_dir', label: '平移', method: 'move_dir', colour: 65,
    args: [['DIRECTION', '方向', DIRECTIONS.concat([['上', 'above'], ['下', 'below']])], ['DISTANCE', '距离(cm)', 'number', 50]],
    py: function (f, a) { return 'move_' + JSON.parse(a.DIRECTION) + '(' + f + ', ' + a.DISTANCE + ')'; } },
  { type: 'move_cir', label: '圆周运动', method: 'move_cir', colour: 65, args: [['RADIUS', '半径(cm)', 'number', 50], ['ANGLE', '角度', 'number', 360]] },
  { type: 'move_arc', label: '弧线运动', method: 'move_arc', colour: 65, args: [['RADIUS', '半径(cm)', 'number', 50], ['ANGLE', '角度', 'number', 180]] },
  { type: 'arrive_alt', label: '到达高度', method: 'arrive_alt', colour: 65, args: [['ALT', '高度(cm)', 'number', 100]] },
  { type: 'arrive_alt_detect', label: '到达高度并检测二维码', method: 'arrive_alt_detect', colour: 65,
    args: [['ALT', '高度(cm)', 'number', 100], ['ID', '二维码', 'number', 1], ['RANGE', '范围(cm)', 'number', 50]],
    py: function (f, a) { return 'arrive_alt(' + f + ', ' + a.ALT + ')\ndetect_qr(' + f + ', ' + a.ID + ', ' + a.RANGE + ')'; } },
  { type: 'flip', label: '空翻', method: 'flip', colour: 65, args: [['DIRECTION', '方向', DIRECTIONS]] },
  { type: 'detect_qr', label: '检测二维码', method: 'detect_qr', colour: 160, args: [['ID', '二维码', 'number', 1], ['RANGE', '范围(cm)', 'number', 50]] },
  { type: 'detect_qr_dir', label: '平移并检测二维码', method: 'detect_qr_dir', colour: 160,
    args: [['DIRECTION', '方向', DIRECTIONS], ['DISTANCE', '距离(cm)', 'number', 50], ['ID', '二维码', 'number', 1], ['RANGE', '范围(cm)', 'number', 50]],
    py: function (f, a) { return 'detect_qr_' + JSON.parse(a.DIRECTION) + '(' + f + ', ' + a.DISTANCE + ', ' + a.ID + ', ' + a.RANGE + ')'; } },
  { type: 'detect_qr_triaxial', label: '三轴移动并检测二维码', method: 'detect_qr_triaxial', colour: 160,
    args: [['X', 'x(cm)', 'number', 0], ['Y', 'y(cm)', 'number', 0], ['Z', 'z(cm)', 'number', 0], ['ID', '二维码', 'number', 1], ['RANGE', '范围(cm)', 'number', 50]] },
  { type: 'take_photo', label: '拍照', method: 'take_photo', colour: 160, args: [['DIRECTION', '方向', [['前', 'front'], ['下', 'below']]], ['NAME', '文件名', 'text', 'photo1']] },
  { type: 'identify_colors_cv', label: '识别颜色', method: 'identify_colors_cv', colour: 160, args: [['DIRECTION', '方向', [['前', 'front'], ['下', 'below']]]] },
  { type: 'identify_color_cv', label: '识别指定颜色', method: 'identify_color_cv', colour: 160,
    args: [['DIRECTION', '方向', [['前', 'front'], ['下', 'below']]], ['COLOR', '颜色', [['红色', 'red'], ['橙色', 'orange'], ['黄色', 'yellow'], ['绿色', 'green'], ['青色', 'cyan'], ['蓝色', 'blue'], ['紫色', 'magenta']]]] },
  { type: 'read_alt', label: '读取高度', method: 'read_alt', colour: 190, read: true },
  { type: 'read_qr', label: '读取二维码', method: 'read_qr', colour: 190, read: true },
  { type: 'read_battery', label: '读取电量', method: 'read_battery', colour: 190, read: true },
  { type: 'read_color', label: '读取颜色', method: 'read_color', colour: 190, read: true },
  { type: 'tof_ranging', label: 'TOF测距', method: 'tof_ranging', colour: 190, read: true },
  { type: 'infrared', label: '红外', method: 'infrared', colour: 210, args: [['ON_OFF', '', ON_OFF]], raw: true },
  { type: 'buzzer', label: '蜂鸣器', method: 'buzzer', colour: 210, args: [['ON_OFF', '', ON_OFF]], raw: true },
  { type: 'clamp', label: '夹爪力度', method: 'clamp', colour: 210, args: [['POWER', '力度', 'number', 50]] },
  { type: 'clamp_angle', label: '夹爪角度', method: 'clamp_angle', colour: 210, args: [['ANGLE', '角度', 'number', 90]] },
  { type: 'led_all_on', label: '灯光常亮', method: 'ledAllOn', colour: 290, args: [['COLOR', '颜色', COLORS]],
    py: function (f, a) { return 'light_on(' + f + ', ' + pyColor(a.COLOR) + ')'; } },
  { type: 'led_all_off', label: '灯光关闭', method: 'ledAllOff', colour: 290, py: function (f) { return 'light_off(' + f + ')'; } },
  { type: 'led_flicker', label: '灯光闪烁', method: 'ledFlicker', colour: 290, args: [['MS', '间隔(ms)', 'number', 500], ['COLOR', '颜色', COLORS]],
    py: function (f, a) { return 'light_flicker(' + f + ', ' + pyColor(a.COLOR) + ', ' + a.MS + ')'; } },
  { type: 'led_breathing', label: '灯光呼吸', method: 'ledBreathing', colour: 290, args: [['COLOR', '颜色', COLORS]],
    py: function (f, a) { return 'light_breathing(' + f + ', ' + pyColor(a.COLOR) + ')'; } }
];

function pyColor(quoted) {
  return '0x' + quoted.replace(/["#]/g, '');
}

function defineDroneBlock(spec) {
  Blockly.Blocks[spec.type] = {
    init: function () {
      this.appendDummyInput().appendField(new Blockly.FieldDropdown(flightOptions), 'FLIGHT').appendField(spec.label);
      (spec.args || []).forEach(function (arg) {
        if (arg[2] === 'number') {
          this.appendValueInput(arg[0]).setCheck('Number').appendField(arg[1]);
        } else {
          var field = arg[2] === 'text' ? new Blockly.FieldTextInput(arg[3]) : new Blockly.FieldDropdown(arg[2]);
          this.appendDummyInput().appendField(arg[1]).appendField(field, arg[0]);
        }
      }, this);
      this.setInputsInline(true);
      if (spec.read) {
        this.setOutput(true, 'Number');
      } else {
        this.setPreviousStatement(true);
        this.setNextStatement(true);
      }
      this.setColour(spec.colour);
    }
  };

  // the block's arguments in order: numbers as code, fields quoted unless left raw
  function argsOf(block, generator, order, raw) {
    var values = {};
    (spec.args || []).forEach(function (arg) {
      if (arg[2] === 'number') {
        values[arg[0]] = generator.valueToCode(block, arg[0], order) || '0';
      } else {
        var value = block.getFieldValue(arg[0]);
        values[arg[0]] = raw ? value : JSON.stringify(value);
      }
    });
    return values;
  }

  python.pythonGenerator.forBlock[spec.type] = function (block, generator) {
    var flight = block.getFieldValue('FLIGHT');
    var a = argsOf(block, generator, python.Order.NONE, spec.raw);
    var code = spec.py ? spec.py(flight, a) : spec.type + '(' + [flight].concat(Object.values(a)).join(', ') + ')';
    return spec.read ? [code, python.Order.FUNCTION_CALL] : code + '\n';
  };

  javascript.javascriptGenerator.forBlock[spec.type] = function (block, generator) {
    var a = argsOf(block, generator, javascript.Order.NONE, false);
    var call = 'await CSharp.' + spec.method + '(' + [JSON.stringify(block.getFieldValue('FLIGHT'))].concat(Object.values(a)).join(', ') + ')';
    return spec.read ? ['(' + call + ')', javascript.Order.AWAIT] : call + ';\n';
  };
}

DRONE_BLOCKS.forEach(defineDroneBlock);

/** The blocks that name no flight. */
Blockly.Blocks['program_start'] = {
  init: function () {
    this.appendDummyInput().appendField('开始');
    this.setNextStatement(true);
    this.setColour(120);
  }
};
Blockly.Blocks['program_end'] = {
  init: function () {
    this.appendDummyInput().appendField('结束');
    this.setPreviousStatement(true);
    this.setColour(120);
  }
};
Blockly.Blocks['delay'] = {
  init: function () {
    this.appendValueInput('MS').setCheck('Number').appendField('等待(ms)');
    this.setPreviousStatement(true);
    this.setNextStatement(true);
    this.setColour(120);
  }
};
['log', 'show_message'].forEach(function (type) {
  Blockly.Blocks[type] = {
    init: function () {
      this.appendValueInput('TEXT').appendField(type === 'log' ? '写日志' : '显示消息');
      this.setPreviousStatement(true);
      this.setNextStatement(true);
      this.setColour(120);
    }
  };
});

python.pythonGenerator.forBlock['program_start'] = function () { return 'start()\n'; };
python.pythonGenerator.forBlock['program_end'] = function () { return 'end()\n'; };
python.pythonGenerator.forBlock['delay'] = function (block, generator) {
  return 'delay(' + (generator.valueToCode(block, 'MS', python.Order.NONE) || '0') + ')\n';
};
python.pythonGenerator.forBlock['log'] = python.pythonGenerator.forBlock['show_message'] = function (block, generator) {
  return 'print(' + (generator.valueToCode(block, 'TEXT', python.Order.NONE) || "''") + ')\n';
};

javascript.javascriptGenerator.forBlock['program_start'] = function () { return 'await CSharp.start();\n'; };
javascript.javascriptGenerator.forBlock['program_end'] = function () { return 'await CSharp.stop();\n'; };
javascript.javascriptGenerator.forBlock['delay'] = function (block, generator) {
  return 'await CSharp.delay(' + (generator.valueToCode(block, 'MS', javascript.Order.NONE) || '0') + ');\n';
};
javascript.javascriptGenerator.forBlock['log'] = function (block, generator) {
  return 'await CSharp.log(String(' + (generator.valueToCode(block, 'TEXT', javascript.Order.NONE) || "''") + '));\n';
};
javascript.javascriptGenerator.forBlock['show_message'] = function (block, generator) {
  return 'await CSharp.showMessage(String(' + (generator.valueToCode(block, 'TEXT', javascript.Order.NONE) || "''") + '));\n';
};
